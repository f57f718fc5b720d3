using Peldera.FeatureFlags.Entities;
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure.FeatureFlags;

public interface IFeatureFlagsProvider
{
    void SetFeatureFlags(string tenantId);

    IFeatureFlags GetFeatureFlags();
}

/// <summary>
/// Flags come from environment variables named as the IFeatureFlags properties, read again for
/// every scan; they are the same for every tenant.
/// </summary>
public sealed class FeatureFlagsProvider : IFeatureFlagsProvider
{
    private IFeatureFlags _featureFlags;

    public void SetFeatureFlags(string tenantId) =>
        _featureFlags = ConfigurationProvider.LoadFromEnvironmentVariables<IFeatureFlags>();

    public IFeatureFlags GetFeatureFlags() =>
        _featureFlags ??= ConfigurationProvider.LoadFromEnvironmentVariables<IFeatureFlags>();
}
