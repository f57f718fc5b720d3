namespace Peldera.FeatureFlags;

/// <summary>
/// Interface for setting up a feature flag evaluator at application startup.
/// </summary>
public interface IFeatureFlagsInitializer : IDisposable
{
    /// <summary>
    /// Completes initialization of the feature flag evaluator.
    /// </summary>
    Task Initialize();
}
