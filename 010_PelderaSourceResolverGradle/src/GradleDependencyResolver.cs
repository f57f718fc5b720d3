/*
 * Resolves one Gradle manifest into dependency results and times the whole run under that
 * manifest's path. The shared resolution service is reset and tagged with the manifest and the
 * Gradle type. The command executor then produces a dependencies report for the manifest's folder
 * and its modules. The report is parsed with the scan's four Gradle scope lists, and the parsed
 * rows are fed to the generic text-tree resolver. Whatever the outcome, the service's collected
 * results are returned.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Gradle.CommandExecutor;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

namespace Peldera.SourceResolver.Gradle;

/// <summary>
/// Resolves one build with its modules from Gradle's dependencies report, read with the scan's
/// Gradle scope settings. A report with FAILED rows gives a partial result.
/// </summary>
public sealed class GradleDependencyResolver(
    IDependencyResolutionService dependencyResolutionService,
    IGradleCommandExecutor gradleCommandExecutor,
    IScanArgumentsProvider scanArgumentsProvider,
    IExtendedLogger logger,
    IFileSystem fileSystem,
    IExecutionTimeCollector executionTimeCollector) : IDependencyResolver
{
    /// <summary>
    /// Only a wrapper: the timing is recorded under the "DependencyResolver" flow, the manifest
    /// path and the Gradle module type name.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory,
        string relativeFilePath, ResolveOptions resolveOptions) =>
        executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(baseDirectory, relativeFilePath, resolveOptions),
            "DependencyResolver",
            relativeFilePath,
            nameof(ResolvingModuleType.Gradle));

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(string baseDirectory,
        string relativeFilePath, ResolveOptions resolveOptions)
    {
        // Resetting first clears what an earlier manifest left in the shared service, so the file
        // and type set next describe this run alone.
        dependencyResolutionService.ResetDependencyResolution();
        dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Gradle);
        try
        {
            // The folder of the manifest, e.g. base "/src" with "app/build.gradle" gives
            // "/src/app"; the combined path always has a parent, hence the null-forgiving
            // operator.
            var workingDirectory = fileSystem.Path.GetDirectoryName(fileSystem.Path.Combine(baseDirectory, relativeFilePath))!;
            // The cast expects the options built by the Gradle analyzer; any other ResolveOptions
            // type would throw InvalidCastException, which the catch below does not handle.
            var report = await gradleCommandExecutor.GetDependenciesReport(baseDirectory, workingDirectory,
                ((GradleResolveOptions)resolveOptions).Modules);
            var scanArguments = (ScanArguments)scanArgumentsProvider.GetScanArguments();
            // The scope lists are passed in a fixed order: excluded, included, dev, then plugin.
            var rows = new GradleTextTreeRow().Parse(report, scanArguments.GradleExcludedScopes.ToList(),
                scanArguments.GradleIncludedScopes.ToList(), scanArguments.GradleDevDependenciesScopes.ToList(),
                scanArguments.GradlePluginDependenciesScopes.ToList());
            // The static resolver writes each dependency of the parsed tree into the same service
            // that EndDependencyResolution reads below.
            TextTreeDependencyResolver<IGradleTextTreeRow>.ResolveTreeDependencies(rows.Dependencies, dependencyResolutionService);
            dependencyResolutionService.SetDependencyResolverStatus(rows.IsPartialResult
                ? DependencyResolverStatus.PartialSuccess
                : DependencyResolverStatus.FullResults);
        }
        catch (PackageManagerException e)
        {
            // Only PackageManagerException is handled; its own status and message replace any
            // status set before it was thrown.
            e.Log(logger);
            dependencyResolutionService.SetDependencyResolverStatus(e.Status);
            dependencyResolutionService.SetMessage(e.Message);
        }

        // Reached after both success and a handled failure, so the caller always gets an array,
        // possibly empty.
        return dependencyResolutionService.EndDependencyResolution().ToArray();
    }
}
