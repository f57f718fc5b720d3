/*
 * Connection settings for local storage, where each property's ConfigurationOptions attribute
 * allows a default: false for the Minio flag and an empty string for the rest.
 */
using Peldera.Infra;

namespace Peldera.Collectors.Storage.Abstractions;

public interface ILocalStorageServiceConfiguration
{
    [ConfigurationOptions(DefaultValue = false, AllowDefault = true)]
    bool UseMinio { get; }

    [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
    string AccessKey { get; }

    [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
    string SecretKey { get; }

    [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
    string Region { get; }

    /// <summary>
    /// This is the only member with a setter, so it can be changed.
    /// </summary>
    [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
    string ServiceUrl { get; set; }
}
