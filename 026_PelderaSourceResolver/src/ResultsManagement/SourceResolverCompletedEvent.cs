namespace Peldera.SourceResolver.ResultsManagement;

/// <summary>
/// Published with the results URL when a scan completes.
/// </summary>
public sealed record SourceResolverCompletedEvent(Guid ScanId, string Status, bool? DeltaScan, Guid? DeltaScanReferenceScanId)
{
    public static SourceResolverCompletedEvent Completed(Guid scanId, bool? deltaScan, Guid? deltaScanReferenceScanId) =>
        new(scanId, SourceResolverStatus.Completed, deltaScan, deltaScanReferenceScanId);
}
