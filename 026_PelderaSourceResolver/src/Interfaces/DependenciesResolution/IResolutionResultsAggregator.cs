/*
 * Builds the final result from the start time, the analyzed files and the package-manager results.
 * The last three arguments give whether delta scan applied, its reference scan, and whether a
 * reference was stored.
 */
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Interfaces.DependenciesResolution;

public interface IResolutionResultsAggregator
{
    Task<SourceResolverResult> BuildSourceResolverResult(DateTime startTime, IReadOnlyCollection<FileMetadata> analyzedFiles,
        ICollection<PackageManagerResolutionResults> packageManagerResolutionResults, bool deltaScan, Guid deltaScanReferenceScanId, bool deltaScanReferenceStored);
}
