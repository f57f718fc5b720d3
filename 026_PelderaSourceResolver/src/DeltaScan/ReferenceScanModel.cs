/*
 * Settable properties let the case-insensitive deserializer fill this from the GET response.
 */
namespace Peldera.SourceResolver.DeltaScan;

public sealed class ReferenceScanModel
{
    public Guid ScanId { get; set; }
    public DateTime CreationDateTime { get; set; }
}
