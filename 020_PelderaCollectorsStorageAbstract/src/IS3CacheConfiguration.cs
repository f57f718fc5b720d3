using Peldera.Infra;

namespace Peldera.Collectors.Storage.Abstractions;

/// <summary>
/// Settings for a key-value cache kept as objects in a storage bucket.
/// </summary>
public interface IS3CacheConfiguration
{
    [ConfigurationOptions(DefaultValue = "default", AllowDefault = true)]
    string ServiceName { get; }

    [ConfigurationOptions(DefaultValue = "unknown", AllowDefault = true)]
    string CollectorStorageBucket { get; }

    /// <summary>
    /// Cache objects are placed under this folder inside the bucket.
    /// </summary>
    [ConfigurationOptions(DefaultValue = "S3Cache", AllowDefault = true)]
    string S3CacheFolder { get; }

    /// <summary>
    /// Number in days how old data, we are up to delete
    /// </summary>
    [ConfigurationOptions(DefaultValue = 3650, AllowDefault = true)]
    int S3CacheTtl { get; }
}
