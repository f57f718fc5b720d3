// Stand-in for the Redis publisher of scan statuses: a scan's status (or results URL) and its completed
// event are kept in the distributed cache under "ScanStatus:<scanId>", for a day.
using Peldera.Distributed.Cache;
using Peldera.SourceResolver.ResultsManagement;
using Peldera.SourceResolver.ResultsManagement.Redis;

namespace DistributedCache;

public sealed class InMemoryRedisCachePublisher(IDistributedCacheProvider cacheProvider) : IRedisCachePublisher
{
    private static readonly TimeSpan Expiration = TimeSpan.FromDays(1);

    public Task<string?> GetScanStatus(Guid scanId) => cacheProvider.GetGroupValue<string?>($"ScanStatus:{scanId}", "status");

    public async Task UpdateScanStatus(Guid scanId, string statusOrResultUrl, SourceResolverCompletedEvent? completedEvent = default)
    {
        await cacheProvider.PutGroupValue($"ScanStatus:{scanId}", "status", statusOrResultUrl, Expiration);
        if (completedEvent != null)
        {
            await cacheProvider.PutGroupValue($"ScanStatus:{scanId}", "completed", completedEvent, Expiration);
        }
    }
}
