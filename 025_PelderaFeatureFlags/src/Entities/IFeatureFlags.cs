using Peldera.Infra;

namespace Peldera.FeatureFlags.Entities;

/// <summary>
/// The flags the resolver reads, one environment variable each.
/// </summary>
public interface IFeatureFlags
{
    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool DeltaScanEnabled { get; }

    /// <summary>
    /// Days; 0 means unset, so the configured TTL applies.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = 0)]
    int DeltaScanTtl { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool ScaObfuscationEnabled { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool ScaSecureSandbox { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool UseQuickAnalysis { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool ScaPnpmScanEnabled { get; }
}
