using Peldera.Infra;

namespace Peldera.SourceResolver.ElasticClient;

/// <summary>
/// Read from environment variables named as the properties, with the sandbox environment's defaults.
/// </summary>
public interface IElasticConfig
{
    [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
    string ElasticHost { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
    string ElasticUsername { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
    string ElasticPassword { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "PPE")]
    string Environment { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "17,1115")]
    string ExcludedTenants { get; }
}
