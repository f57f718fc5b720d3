/*
 * POST body with the scan id, the on-prem flag and a time-to-live in days.
 */
namespace Peldera.SourceResolver.DeltaScan;

public sealed class ReferenceScanPostRequest
{
    public Guid ScanId { get; set; } = Guid.Empty;
    public bool IsOnPrem { get; set; }
    public int TtlInDays { get; set; }
}
