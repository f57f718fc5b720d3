/*
 * Contract taking two scan ids and reporting success as a boolean.
 */
namespace Peldera.SourceResolver.DeltaScan;

public interface IDeltaScanResolverClient
{
    Task<bool> PutReferenceScanAsync(Guid onPremScanId, Guid onCloudScanId);
}
