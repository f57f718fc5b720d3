using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Interfaces.DependenciesResolution;

public interface IDependencyResolutionConfigurationManager
{
    Task<DependencyResolutionConfiguration> GenerateDependencyResolutionConfiguration(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory);
    ScanFilePattern GetAllResolverRequiredFilesPattern();
}

public interface IDependencyResolvingService
{
    Task<PackageManagerResolutionResults> ResolveDependenciesConfig(ManifestResolvingConfiguration config);
}

public interface IResolutionConfigurationGenerator
{
    Task<IReadOnlyCollection<ManifestResolvingConfiguration>> GetConfigurationsForManifestFiles(IEnumerable<FileMetadata> files);
    Task<List<string>> GetConfigurationFiles();
}

public interface IResolutionResultsAggregator
{
    Task<SourceResolverResult> BuildSourceResolverResult(DateTime startTime, IReadOnlyCollection<FileMetadata> analyzedFiles,
        ICollection<PackageManagerResolutionResults> packageManagerResolutionResults, bool deltaScan, Guid deltaScanReferenceScanId, bool deltaScanReferenceStored);
}

public interface IResolutionResultsMergeService
{
    DependencyResolutionResult MergeDependencyResolution(DependencyResolutionResult previous, DependencyResolutionResult toAppend);
}
