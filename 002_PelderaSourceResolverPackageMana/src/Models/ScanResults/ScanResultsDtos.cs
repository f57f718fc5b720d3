using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

// What the scan-results service is sent as a scan's evidences.

public sealed record ManifestDto(string ManifestPath, string ResolvingModuleType, string DependencyResolverStatus,
    string Message, int DependenciesCount);

public sealed record FingerprintDto(long Size, string FilePath, string Type, string Value);

public sealed record DependencyDto(Guid NodeId, string Name, string Version, IReadOnlyCollection<Guid> Children);

public sealed class RiskReportWarningDto
{
    public string AffectedFile { get; set; }
    public string WarningCode { get; set; }
}

public static class DependencyResolutionResultExtensions
{
    /// <summary>
    /// The result's dependency tree: each package with the node ids of its children.
    /// </summary>
    public static IEnumerable<DependencyDto> Map(this DependencyResolutionResult result) =>
        result.Dependencies.Select(d => new DependencyDto(d.Id.NodeId, d.Id.Name, d.Id.Version,
            d.Children.Select(child => child.NodeId).ToList()));
}
