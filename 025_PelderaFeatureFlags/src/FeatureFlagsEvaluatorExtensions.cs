using Peldera.FeatureFlags.Context;

namespace Peldera.FeatureFlags;

/// <summary>
/// Methods that enhance the functionality of <see cref="IContextFeatureFlagsEvaluator"/>
/// </summary>
public static class FeatureFlagsEvaluatorExtensions
{
    /// <summary>
    /// Comparison is ordinal and case-sensitive: only the exact string "on" counts as enabled, so
    /// "On", "true", null or any treatment name yields false.
    /// </summary>
    private const string DefaultEnabledFlagEvaluation = "on";

    /// <summary>
    /// Returns true if the flag evaluates to 'on'. Otherwise, returns false.
    /// </summary>
    public static bool IsFlagEnabled(this IFeatureFlagsEvaluator featureFlagsEvaluator, string flagKey) =>
        featureFlagsEvaluator.EvaluateFlag(flagKey) == DefaultEnabledFlagEvaluation;

    /// <summary>
    /// Builds a <see cref="FeatureFlagsEvaluationContext"/> with the provided context attributes and then checks
    /// if the flag is enabled. Returns true if the flag evaluates to 'on'. Otherwise, returns false.
    /// </summary>
    public static bool IsFlagEnabled(
        this IContextFeatureFlagsEvaluator contextFeatureFlagsEvaluator,
        string flagKey,
        string tenantId,
        string platform = "",
        string accountType = "",
        string requestOrigin = "") =>
            contextFeatureFlagsEvaluator.IsFlagEnabled(
                flagKey,
                new FeatureFlagsEvaluationContext(tenantId, platform, accountType, requestOrigin));

    /// <summary>
    /// Checks if the flag is enabled with the provided evaluation context. Returns true if the flag evaluates to 'on'.
    /// Otherwise, returns false.
    /// </summary>
    public static bool IsFlagEnabled(
        this IContextFeatureFlagsEvaluator contextFeatureFlagsEvaluator,
        string flagKey,
        FeatureFlagsEvaluationContext context) =>
            contextFeatureFlagsEvaluator.EvaluateFlag(flagKey, context) == DefaultEnabledFlagEvaluation;
}
