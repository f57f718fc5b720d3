using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.ScaResolverResults;

public static class ScaResolverConstants
{
    /// <summary>
    /// Results file written by an earlier resolver run, found in any folder.
    /// </summary>
    public static ScanFilePattern DependencyResultsPattern => new(".dormevia-results.json");
}
