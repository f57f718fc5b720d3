// Stand-in for the Redis cache behind IDistributedCacheProvider: keys and groups of fields live in this
// process's memory until they expire; values are kept as JSON, as Redis keeps strings, so readers get copies.
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Peldera.Distributed.Cache;

namespace DistributedCache;

public sealed class InMemoryDistributedCacheProvider : IDistributedCacheProvider
{
    private sealed record Entry(ConcurrentDictionary<string, string> Fields, DateTime ExpiresAt);

    // A plain key is a group with the one field "".
    private readonly ConcurrentDictionary<string, Entry> _entries = new();

    public Task<T> GetValue<T>(string key, TimeSpan? keyExpirationTime = null) => GetGroupValue<T>(key, "", keyExpirationTime);

    public Task<bool> PutValue<T>(string key, T value, TimeSpan keyExpirationTime)
    {
        _entries[key] = new Entry(new ConcurrentDictionary<string, string> { [""] = JsonConvert.SerializeObject(value) }, DateTime.UtcNow + keyExpirationTime);
        return Task.FromResult(true);
    }

    /// <summary>
    /// An expired entry that no read has swept out is still in the dictionary, so removing it
    /// reports true here, whereas Redis drops expired keys and deleting one reports that nothing
    /// was removed.
    /// </summary>
    public Task<bool> RemoveKey(string key) => Task.FromResult(_entries.TryRemove(key, out _));

    public Task<bool> SetNxValue<T>(string key, T value, TimeSpan keyExpirationTime)
    {
        var entry = new Entry(new ConcurrentDictionary<string, string> { [""] = JsonConvert.SerializeObject(value) }, DateTime.UtcNow + keyExpirationTime);
        return Task.FromResult(Live(key) == null && _entries.TryAdd(key, entry));
    }

    public Task<long> RemoveByPrefix(string keyPrefix) =>
        Task.FromResult((long)_entries.Keys.Where(k => k.StartsWith(keyPrefix, StringComparison.Ordinal)).Count(k => _entries.TryRemove(k, out _)));

    public Task<bool> PutGroupValue<T>(string groupKey, string field, T value, TimeSpan keyExpirationTime)
    {
        var entry = _entries.AddOrUpdate(groupKey, _ => new Entry(new(), DateTime.UtcNow + keyExpirationTime),
            (_, old) => old with { ExpiresAt = DateTime.UtcNow + keyExpirationTime });
        entry.Fields[field] = JsonConvert.SerializeObject(value);
        return Task.FromResult(true);
    }

    public Task<T> GetGroupValue<T>(string groupKey, string field, TimeSpan? keyExpirationTime = null)
    {
        var entry = Live(groupKey);
        if (entry == null || !entry.Fields.TryGetValue(field, out var json))
        {
            return Task.FromResult(default(T));
        }

        // Sliding expiration: reading with a time renews the key.
        if (keyExpirationTime.HasValue)
        {
            _entries[groupKey] = entry with { ExpiresAt = DateTime.UtcNow + keyExpirationTime.Value };
        }

        return Task.FromResult(JsonConvert.DeserializeObject<T>(json));
    }

    public Task<bool> RemoveGroup(string groupKey) => RemoveKey(groupKey);

    public Task<bool> RemoveGroupField(string groupKey, string field) =>
        Task.FromResult(Live(groupKey)?.Fields.TryRemove(field, out _) ?? false);

    private Entry? Live(string key)
    {
        if (!_entries.TryGetValue(key, out var entry))
        {
            return null;
        }

        if (entry.ExpiresAt > DateTime.UtcNow)
        {
            return entry;
        }

        _entries.TryRemove(key, out _);
        return null;
    }
}
