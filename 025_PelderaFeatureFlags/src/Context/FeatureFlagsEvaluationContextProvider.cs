/*
 * Builds the flag evaluation context for the current caller from authentication data and the
 * request context. Service requests get a tenant-only context, or the parameterless "unspecified"
 * context when they carry no tenant. User requests must carry both a tenant and a user id. Their
 * context also holds teams, platform, account type and origin.
 */
using Peldera.Infra;
using Peldera.MicroserviceCommunication;

namespace Peldera.FeatureFlags.Context;

/// <inheritdoc cref="IFeatureFlagsEvaluationContextProvider"/>
public class FeatureFlagsEvaluationContextProvider : IFeatureFlagsEvaluationContextProvider
{
    private readonly ICurrentAuthenticationProvider _currentAuthenticationProvider;
    private readonly IRequestContextAccessor _requestContextAccessor;

    /// <summary>
    /// Main constructor
    /// </summary>
    public FeatureFlagsEvaluationContextProvider(
        IRequestContextAccessor requestContextAccessor,
        ICurrentAuthenticationProvider currentAuthenticationProvider)
    {
        _requestContextAccessor = requestContextAccessor;
        _currentAuthenticationProvider = currentAuthenticationProvider;
    }

    /// <inheritdoc cref="IFeatureFlagsEvaluationContextProvider.CreateContext"/>
    public FeatureFlagsEvaluationContext CreateContext()
    {
        var tenantId = _currentAuthenticationProvider.GetTenantId();
        // Service requests skip the tenant and user checks below, so a missing tenant does not
        // stop them.
        if (_currentAuthenticationProvider.IsServiceRequest())
        {
            if (tenantId.IsNullOrEmpty())
            {
                return new FeatureFlagsEvaluationContext();
            }

            return new FeatureFlagsEvaluationContext(tenantId);
        }

        // For user requests, a null or blank tenant or user id is rejected here before any
        // attribute is read.
        Ensure.NotNullOrWhitespace(nameof(tenantId), tenantId);
        Ensure.NotNullOrWhitespace("userId", _currentAuthenticationProvider.GetUserId());

        // A null team list is treated as empty and joined into one string. Unlike the tenant-only
        // constructor, this map adds userId and teams.
        var contextAttributes = new Dictionary<string, string>
        {
            { "tenantId", tenantId },
            { "userId", _currentAuthenticationProvider.GetUserId() },
            { "teams", _currentAuthenticationProvider.GetUserTeams().EmptyIfNull().ToDelimitedString() },
            { "platform", _requestContextAccessor.RequestContext.Platform },
            { "accountType", _requestContextAccessor.RequestContext.AccountType },
            { "origin", _requestContextAccessor.RequestContext.RequestOrigin }
        };

        return new FeatureFlagsEvaluationContext(tenantId, contextAttributes);
    }
}
