namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

// What the scan-results service is sent as a scan's evidences.

public sealed record FingerprintDto(long Size, string FilePath, string Type, string Value);
