using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace ScaResolver.ScanExecutor;

public static class SourceResolverResultValidator
{
    // Full results, or a manifest whose resolution was not tried: left to another file, not to be resolved,
    // or filtered out by the user.
    private static readonly DependencyResolverStatus[] CompleteStatuses =
    [
        DependencyResolverStatus.FullResults, DependencyResolverStatus.ShouldNotBeResolved,
        DependencyResolverStatus.NotFound, DependencyResolverStatus.SkippedNotAssigned,
        DependencyResolverStatus.Ignored, DependencyResolverStatus.FiltersDependencies
    ];

    /// <summary>
    /// True when some manifest was not fully resolved; each such manifest is logged as a warning.
    /// </summary>
    public static bool SourceResolverResultIsIncomplete(SourceResolverResult sourceResolverResult, IExtendedLogger logger)
    {
        var incomplete = sourceResolverResult.DependencyResolutionResults
            .Where(r => !CompleteStatuses.Contains(r.DependencyResolverStatus)).ToList();

        foreach (var result in incomplete)
            logger.Warning($"Dependencies of {result.PackageManagerFile} were not fully resolved: {result.DependencyResolverStatus}. {result.Message}");

        return incomplete.Count > 0;
    }
}
