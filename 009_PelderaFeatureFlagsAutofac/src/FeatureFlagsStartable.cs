/*
 * Runs the flag initializer at container start and disposes it with the container.
 */
using Autofac;
using Peldera.FeatureFlags;

namespace Peldera.FeatureFlags.Autofac;

public class FeatureFlagsStartable : IStartable, IDisposable
{
    private readonly IFeatureFlagsInitializer _featureFlagsInitializer;
        
    public FeatureFlagsStartable(IFeatureFlagsInitializer featureFlagsInitializer)
    {
        _featureFlagsInitializer = featureFlagsInitializer;
    }

    /// <summary>
    /// Wait returns false after 30 s instead of throwing, so startup continues with flags possibly
    /// uninitialized.
    /// </summary>
    public void Start() => _featureFlagsInitializer.Initialize().Wait(TimeSpan.FromSeconds(30));

    public void Dispose() => _featureFlagsInitializer.Dispose();
}
