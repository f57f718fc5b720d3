using Peldera.Infra;

namespace Peldera.FeatureFlags;

/// <summary>
/// Settings selecting and configuring the evaluation backend; which fields apply depends on
/// FeatureFlagStrategy.
/// </summary>
public interface IFeatureFlagsConfiguration
{
    #region SplitIO

    /// <summary>
    /// When unset, the live Splitio backend is chosen; SplitioLocalFile reads
    /// FeatureFlagsLocalFileLocation instead and Belvelio uses BelvelioFeatureFlagServiceAddress.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = FeatureFlagStrategy.Splitio)]
    FeatureFlagStrategy FeatureFlagStrategy { get; set; }

    /// <summary>
    /// The default is a placeholder host, so the Belvelio strategy needs an explicit address to
    /// reach a real service.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "http://invalid")]
    string BelvelioFeatureFlagServiceAddress { get; }

    /// <summary>
    /// ApiKey for using internal feature flags.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true)]
    string FeatureFlagsApiKey { get; set; }

    /// <summary>
    /// Location of the local split file  relative to main project file.
    /// </summary>
    /// <seealso href="https://help.split.io/hc/en-us/articles/360025976652-Local-Mode-SDK-defineerror-missing-feature-flag">
    /// Local feature flag configuration</seealso>
    [ConfigurationOptions(AllowDefault = true)]
    string FeatureFlagsLocalFileLocation { get; set; }

    /// <summary>
    /// Amount of times to try to initialize the SDK.  This sets the CFG "SdkReadyTimeout" Setting.  -1 Does not timeout.
    /// </summary>
    /// <see href="https://help.split.io/hc/en-us/articles/360020064931"></see>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = 2)]
    int FeatureFlagsInitializationRetries { get; }

    /// <summary>
    /// The hostname to be used for retrieving feature flags.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
    string FeatureFlagsLocalProxyAddress { get; }

    #endregion
}
