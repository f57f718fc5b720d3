namespace Peldera.SourceResolver.Infrastructure.ScanMetadata;

/// <summary>
/// The keys that identify a scan.
/// </summary>
public sealed class ScanMetadataDocument
{
    public string ProjectId { get; set; }
    public string ScanId { get; set; }
    public string TenantId { get; set; }
}
