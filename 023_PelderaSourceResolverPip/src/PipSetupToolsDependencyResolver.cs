/*
 * Resolves a Python build file through the Pip resolution service registered under
 * "SetupToolsResolution". Each call is timed, resets and primes the shared dependency resolution
 * service, and then either reports the file as skipped or builds a Pip command executor for the
 * configured Python versions and runs resolution on the absolute path. Either way the results come
 * from EndDependencyResolution, materialized as an array.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.Pip.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Pip;

/// <summary>
/// This is the main class that implements the <see cref="IDependencyResolver"/> as <see cref="PipSetupToolsDependencyResolver"/>.
/// It is responsible for resolving all the packages using Pip.
/// </summary>
internal sealed class PipSetupToolsDependencyResolver : IDependencyResolver
{
    /// <summary>
    /// Driven in a fixed order per call: reset and setup, optional resolution, then
    /// EndDependencyResolution, whose results are returned.
    /// </summary>
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IPipCommandExecutorFactory _pipCommandExecutorFactory;
    private readonly IPipResolutionService _pipResolutionService;
    private readonly IScanArguments _scanArguments;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;

    /// <summary>
    /// Initializes a new instance of the <see cref="PipSetupToolsDependencyResolver"/> class.
    /// </summary>
    /// <param name="pipResolutionServices">The indexed Pip resolution services.</param>
    /// <param name="dependencyResolutionService">Dependency resolution service.</param>
    /// <param name="pipCommandExecutorFactory">Pip command executor factory.</param>
    /// <param name="scanArguments">Scan arguments.</param>
    /// <param name="executionTimeCollector">Execution time collector.</param>
    /// <param name="fileSystem">File system.</param>
    public PipSetupToolsDependencyResolver(
        IIndex<string, IPipResolutionService> pipResolutionServices,
        IDependencyResolutionService dependencyResolutionService,
        IPipCommandExecutorFactory pipCommandExecutorFactory,
        IScanArgumentsProvider scanArguments,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem)
    {
        _pipResolutionService = pipResolutionServices["SetupToolsResolution"];
        _dependencyResolutionService = dependencyResolutionService;
        _pipCommandExecutorFactory = pipCommandExecutorFactory;
        // Scan arguments are captured once, so the partial-results switch is the same for every
        // file this instance resolves.
        _scanArguments = scanArguments.GetScanArguments();
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
    }

    /// <inheritdoc />
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(
        string baseDirectory,
        string relativeFilePath,
        ResolveOptions resolveOptions)
    {
        // Timed under the same flow name and tag as the requirements resolver.
        return _executionTimeCollector
            .CollectExecutionTimeForManifestFileByFlowAsync(
                () => Resolve(resolveOptions, baseDirectory, relativeFilePath),
                "DependencyResolver",
                relativeFilePath,
                "Pip");
    }

    /// <summary>
    /// Resolves project dependencies for given resolve configuration.
    /// </summary>
    /// <param name="resolveOptions">Resolve options.</param>
    /// <param name="baseDirectory">Project root directory.</param>
    /// <param name="relativeFilePath">File to parse relative path.</param>
    /// <returns>The full list of resolved dependencies.</returns>
    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(
        ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath)
    {
        // Setup runs before the skip check so a skipped result still carries the file path and
        // module type.
        SetupDependencyResolutionService(relativeFilePath);
        // The options must be PipResolveOptions; any other type makes this cast throw
        // InvalidCastException.
        var pipResolveOptions = (PipResolveOptions)resolveOptions;
        // Skips files the options analyzer flagged (every setup.cfg, and a setup.py beside a
        // matched pyproject.toml) and every file when partial results are requested; the status
        // set here replaces FullResults from setup, and no command executor is created.
        if (pipResolveOptions.FileShouldNotBeResolved || _scanArguments.ShouldResolvePartialResults)
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.SkippedNotAssigned);
            return _dependencyResolutionService.EndDependencyResolution().ToArray();
        }

        // Either the single configured version or the default order, Python3 then Python2.
        var configuredPythonVersions = pipResolveOptions.VersionsByPriority;
        var pipCommandExecutor = await _pipCommandExecutorFactory.Create(
            baseDirectory,
            new[] { relativeFilePath },
            configuredPythonVersions);
        // The executor receives the relative path, while resolution receives the combined absolute
        // one.
        var filePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);

        await _pipResolutionService.ResolveDependencies(_dependencyResolutionService, pipCommandExecutor, baseDirectory, filePath);

        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }

    /// <summary>
    /// Reset comes first, before this call's file, module type and status are set; FullResults
    /// stands unless Resolve overrides it.
    /// </summary>
    private void SetupDependencyResolutionService(string relativeFilePath)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.LanguageScript);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
    }
}
