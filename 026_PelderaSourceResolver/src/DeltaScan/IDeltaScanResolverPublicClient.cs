namespace Peldera.SourceResolver.DeltaScan;

/// <summary>
/// This client is for reference scan only and passes through the public cx one auth token.  
/// </summary>
public interface IDeltaScanResolverPublicClient
{
    /// <summary>
    /// Returns null when no reference scan is found or the call fails.
    /// </summary>
    Task<ReferenceScan?> GetReferenceScanAsync(Guid projectId, string hash);
    Task<bool> PostReferenceScanAsync(Guid projectId, string hash, Guid scanId,  bool isOnPrem, int ttlInDays);
}
