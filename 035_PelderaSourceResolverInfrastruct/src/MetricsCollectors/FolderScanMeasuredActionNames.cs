namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

/// <summary>
/// Metric names of the timed steps of a folder scan.
/// </summary>
public static class FolderScanMeasuredActionNames
{
    public const string FolderAnalyzer = "FolderAnalyzer";
    public const string DependencyResolveOptionsAnalyzer = "DependencyResolveOptionsAnalyzer";
    public const string DependencyResolver = "DependencyResolver";
}
