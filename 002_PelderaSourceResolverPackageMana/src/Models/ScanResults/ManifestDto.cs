namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

// What the scan-results service is sent as a scan's evidences.

public sealed record ManifestDto(string ManifestPath, string ResolvingModuleType, string DependencyResolverStatus,
    string Message, int DependenciesCount);
