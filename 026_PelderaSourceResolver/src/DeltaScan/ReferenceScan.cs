/*
 * Immutable lookup result holding a scan id and a creation time, set once.
 */
namespace Peldera.SourceResolver.DeltaScan;

public sealed class ReferenceScan
{
    public ReferenceScan(Guid scanId, DateTime creationDateTime)
    {
        ScanId = scanId;
        CreationDateTime = creationDateTime;
    }

    public Guid ScanId { get; }
    public DateTime CreationDateTime { get; }
}
