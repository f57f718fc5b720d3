/*
 * Request body holding one scan id, which defaults to the empty Guid.
 */
namespace Peldera.SourceResolver.DeltaScan;

public sealed class ReferenceScanLinkPutRequest
{
    public Guid ScanId { get; set; } = Guid.Empty;
}
