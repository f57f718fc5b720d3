/*
 * Decides which Python environments a pip scan needs. A quick path check comes first, then one
 * environment is made for each distinct configured Python version, and each one is logged as it is
 * added.
 */
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Pip;

/// <summary>
/// Offers the environment of each configured Python version (Python 3 when none is configured) when any
/// requirements or setuptools file is in the scanned paths.
/// </summary>
internal sealed class PipExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArgumentsProvider _scanArgumentsProvider;

    public PipExecutionEnvironmentAnalyzer(IFileSystem fileSystem, IExtendedLogger logger,
        IScanArgumentsProvider scanArgumentsProvider, IFeatureFlagsProvider featureFlagsProvider,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _logger = logger;
        _scanArgumentsProvider = scanArgumentsProvider;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        // Any stops at the first path that matches either pattern. An empty list, or no match,
        // returns an empty completed task and logs nothing.
        if (!relativeFilePaths.Any(path => Constants.PipRequirementsScanPattern.IsMatchingAnyPattern(path)
                                           || Constants.PipSetupToolsScanPattern.IsMatchingAnyPattern(path)))
        {
            return Enumerable.Empty<ExecutionEnvironment>().ToTask();
        }

        // Only the mapped versions are used, not the project paths. DefaultIfEmpty supplies the
        // default version when no project has one, and Distinct keeps one environment per version.
        // For example, three projects mapped to versions A, A and B give two environments.
        var environments = _scanArgumentsProvider.GetScanArguments().ProjectRelativePathsToPythonVersionsMapping.Values
            .DefaultIfEmpty(PipResolveOptions.DefaultPythonVersion).Distinct()
            .Select(pythonVersion => Constants.Pythons[pythonVersion].Environment).ToList();
        environments.ForEach(_logger.ExecutionEnvironmentAdded);
        return Task.FromResult(environments.AsEnumerable());
    }
}
