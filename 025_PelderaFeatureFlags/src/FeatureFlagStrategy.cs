namespace Peldera.FeatureFlags;

/// <summary>
/// Various flag strategies available to evaluate feature flags.
/// </summary>
public enum FeatureFlagStrategy
{
    /// <summary>
    /// We use Splitio as our main feature flag evaluation strategy.
    /// </summary>
    Splitio,

    /// <summary>
    /// A local split file is used instead of retrieving flags from a live backend.
    /// </summary>
    SplitioLocalFile,

    /// <summary>
    /// The Belvelio Feature Flag Service is used instead of splits
    /// </summary>
    Belvelio,
}
