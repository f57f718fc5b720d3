namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

// What the scan-results service is sent as a scan's evidences.

public sealed record DependencyDto(Guid NodeId, string Name, string Version, IReadOnlyCollection<Guid> Children);
