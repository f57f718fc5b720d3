namespace Peldera.FeatureFlags.Context;

/// <summary>
/// Handles creation of feature flag evaluation contexts.
/// </summary>
public interface IFeatureFlagsEvaluationContextProvider
{
    /// <summary>
    /// Creates a feature flag evaluation context using environment details.
    /// </summary>
    FeatureFlagsEvaluationContext CreateContext();
}
