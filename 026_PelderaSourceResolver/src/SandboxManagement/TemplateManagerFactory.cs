/*
 * Chooses which registered template manager drives sandbox creation by matching its SecureSandbox
 * value against the ScaSecureSandbox feature flag. The flags are read once in the constructor, so
 * a later flag change does not affect this instance.
 */
using Peldera.FeatureFlags.Entities;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;

namespace Peldera.SourceResolver.SandboxManagement;

public sealed class TemplateManagerFactory
{
    private readonly IReadOnlyCollection<ITemplateManager> _templateManagers;
    private readonly IExtendedLogger _logger;
    private readonly IFeatureFlags _featureFlags;

    public TemplateManagerFactory(IFeatureFlagsProvider featureFlagsProvider,
        IReadOnlyCollection<ITemplateManager> templateManagers, IExtendedLogger logger)
    {
        _templateManagers = templateManagers;
        _logger = logger;
        _featureFlags = featureFlagsProvider.GetFeatureFlags();
    }

    public ITemplateManager CreateTemplateManager()
    {
        var templateManager = _templateManagers
            .FirstOrDefault(x => x.SecureSandbox == _featureFlags.ScaSecureSandbox);
        if (templateManager != null)
        {
            return templateManager;
        }

        _logger.Warning("Could not find desired template manager!");
        // With no match, it logs a warning and falls back to the first registered manager; with
        // none registered, the result is null.
        return _templateManagers.FirstOrDefault();
    }
}
