namespace Peldera.SourceResolver.Infrastructure;

/// <summary>
/// Read from environment variables named as the properties.
/// </summary>
public interface IStorageConfig
{
    bool EnableCommandOutputStorage { get; }

    int UrlValidityPeriodInMinutes { get; }
}
