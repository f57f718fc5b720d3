/*
 * Evaluates a flag for the current caller. Each call asks the provider for a context, then passes
 * the flag key and that context to the context-aware evaluator. It returns that evaluator's raw
 * string result.
 */
using Peldera.FeatureFlags.Context;

namespace Peldera.FeatureFlags;

/// <summary>
/// Handles evaluations for feature flags
/// </summary>
public class FeatureFlagsEvaluator : IFeatureFlagsEvaluator
{
    private readonly IContextFeatureFlagsEvaluator _contextFeatureFlagsEvaluator;
    private readonly IFeatureFlagsEvaluationContextProvider _featureFlagsEvaluationContextProvider;

    /// <summary>
    /// Main constructor
    /// </summary>
    public FeatureFlagsEvaluator(
        IContextFeatureFlagsEvaluator contextFeatureFlagsEvaluator,
        IFeatureFlagsEvaluationContextProvider featureFlagsEvaluationContextProvider)
    {
        _contextFeatureFlagsEvaluator = contextFeatureFlagsEvaluator;
        _featureFlagsEvaluationContextProvider = featureFlagsEvaluationContextProvider;
    }

    /// <inheritdoc cref="IFeatureFlagsEvaluator.EvaluateFlag"/>
    public string EvaluateFlag(string flagKey)
    {
        // The context is rebuilt on every call, so it reflects whoever is authenticated when the
        // flag is checked.
        var context = _featureFlagsEvaluationContextProvider.CreateContext();
        return _contextFeatureFlagsEvaluator.EvaluateFlag(flagKey, context);
    }
}
