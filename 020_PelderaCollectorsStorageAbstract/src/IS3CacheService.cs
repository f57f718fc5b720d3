/*
 * Cache contract for typed items kept under string keys, with set, get and delete each offered
 * with or without a bucket.
 */
namespace Peldera.Collectors.Storage.Abstractions;

public interface IS3CacheService
{
    /// <summary>
    /// The overloads without a bucket leave the choice of bucket to the implementation.
    /// </summary>
    Task SetAsync<TItem>(string key, TItem item, CancellationToken cancellationToken);

    Task SetAsync<TItem>(string bucket, string key, TItem item, CancellationToken cancellationToken);

    Task DeleteAsync(string key, CancellationToken cancellationToken);

    Task DeleteAsync(string bucket, string key, CancellationToken cancellationToken);

    Task<TItem> GetAsync<TItem>(string key, CancellationToken cancellationToken);

    Task<TItem> GetAsync<TItem>(string bucket, string key, CancellationToken cancellationToken);
}
