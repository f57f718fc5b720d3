namespace Peldera.FeatureFlags.Context;

/// <summary>
/// Evaluation context for feature flag evaluations
/// </summary>
/// <remarks>
/// When creating DTO's for feature flag evaluation (external clients to the Feature Flag Service), this class should
/// be mimicked exactly to ensure deserialization.
/// </remarks>
public class FeatureFlagsEvaluationContext
{
    /// <summary>
    /// Evaluation context with default unknown/unspecified values for tenantId
    /// </summary>
    public FeatureFlagsEvaluationContext()
        : this(key: "unspecified", attributes: new Dictionary<string, string>())
    { }

    /// <summary>
    /// Convenience constructor for simpler specification of allowed context attributes.
    /// </summary>
    /// <param name="tenantId">tenant identifier</param>
    /// <param name="platform">platform the request originated from</param>
    /// <param name="accountType">type of the account</param>
    /// <param name="requestOrigin">origin of the request</param>
    public FeatureFlagsEvaluationContext(
        string tenantId,
        string platform = "",
        string accountType = "",
        string requestOrigin = "")
        : this(
              key: tenantId,
              attributes: new Dictionary<string, string>
              {
                { "tenantId", tenantId },
                { "platform", platform },
                { "accountType", accountType },
                { "origin", requestOrigin }
              })
    { }

    /// <summary>
    /// Main constructor
    /// </summary>
    /// <param name="key">Evaluation key for context</param>
    /// <param name="attributes">Attributes that define the evaluation context</param>
    public FeatureFlagsEvaluationContext(string key, IDictionary<string, string> attributes)
    {
        // The dictionary is stored by reference, not copied, so changes the caller makes to it
        // afterwards show up in Attributes.
        Key = key;
        Attributes = attributes;
    }

    /// <summary>
    /// Singular evaluation key used for the evaluation context.
    /// </summary>
    public string Key { get; }

    /// <summary>
    /// Map of additional evaluation context-specific attributes
    /// </summary>
    public IDictionary<string, string> Attributes { get; }
}
