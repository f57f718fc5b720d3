/*
 * Picks the lock files out of a scan's file list, gives each one Pub resolve options, and passes
 * the same files to the scan-file store before returning the configuration. GenerateResolveOptions
 * only wraps this work in a timing measurement tagged with the package manager name. The scan
 * arguments are fetched once in the constructor and reused on every store call. The options
 * created here are what make PubDependencyResolver accept a file, because it ignores any other
 * options type.
 */
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using static Peldera.Infra.StringExtensions;

namespace Peldera.SourceResolver.Pub;

public sealed class PubResolveOptionsAnalyser : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IStoreScanFiles _storeScanFiles;
    private readonly Infrastructure.ScanArgumentsConfiguration.IScanArguments _scanArguments;
    public bool IsQuickAnalyzer => false;

    public PubResolveOptionsAnalyser(
        IFileSystem fileSystem,
        IExecutionTimeCollector executionTimeCollector,
        IStoreScanFiles storeScanFiles,
        IScanArgumentsProvider scanArgumentsProvider)
    {
        _fileSystem = fileSystem;
        _executionTimeCollector = executionTimeCollector;
        _storeScanFiles = storeScanFiles;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var tags = new Dictionary<string, string> { { "PackageManager", nameof(DependencyType.Pub) } };
        return _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            "ResolveOptionsAnalyzerPM",
            tags);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();
        // Only the file name is compared with the lock file name, so lock files in any
        // subdirectory qualify. The query is lazy and runs again when Store enumerates it.
        var filePaths = relativeFilePaths.Where(s => _fileSystem.Path.GetFileName(s).EqualsIgnoreCase(Constants.LockFileName));
        foreach (var file in filePaths)
        {
            // TryAdd keeps the first options when a path is repeated, instead of throwing.
            dependencyResolutionConfiguration.FileResolveConfigurations.TryAdd(file, new PubResolveOptions());
        }

        // Store runs only after the configuration is built; if it throws, no configuration is
        // returned.
        await _storeScanFiles.Store(baseDirectory, _scanArguments, filePaths);
        return dependencyResolutionConfiguration;
    }
}
