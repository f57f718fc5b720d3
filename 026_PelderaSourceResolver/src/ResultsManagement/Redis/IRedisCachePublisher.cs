/*
 * Contract to read and update a scan's status string, where an update may carry a completed event.
 */
using Peldera.SourceResolver.ResultsManagement;

namespace Peldera.SourceResolver.ResultsManagement.Redis;

public interface IRedisCachePublisher
{
	Task<string?> GetScanStatus(Guid scanId);
	Task UpdateScanStatus(Guid scanId, string statusOrResultUrl, SourceResolverCompletedEvent? completedEvent = default);

}
