namespace Peldera.FeatureFlags;

/// <summary>
/// Evaluates feature flags using a default context from the infrastructure when none is specified.
/// </summary>
public interface IFeatureFlagsEvaluator
{
    /// <summary>
    /// Evaluates a feature flag based on its key and infrastructure evaluation context.
    /// </summary>
    /// <param name="flagKey">the unique key identifying the flag</param>
    /// <returns>the evaluation of the flag</returns>
    string EvaluateFlag(string flagKey);
}
