using Peldera.FeatureFlags.Context;

namespace Peldera.FeatureFlags;

/// <summary>
/// Allows for an overloaded evaluator to accept a context before action is taken.
/// </summary>
public interface IContextFeatureFlagsEvaluator
{
    /// <summary>
    /// Evaluates a feature flag based on its key and evaluation context.
    /// </summary>
    /// <param name="featureFlagKey">the unique key identifying the flag</param>
    /// <param name="context">evaluation context</param>
    /// <returns>the evaluation of the flag</returns>
    string EvaluateFlag(string featureFlagKey, FeatureFlagsEvaluationContext context);
}
