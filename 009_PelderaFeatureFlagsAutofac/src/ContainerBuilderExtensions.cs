/*
 * Adds a fluent shortcut that registers the feature-flag module on an Autofac builder.
 */
using Autofac;
using Peldera.FeatureFlags.Autofac;

namespace Peldera.FeatureFlags.Autofac;

public static class ContainerBuilderExtensions
{
    public static ContainerBuilder RegisterFeatureFlags(this ContainerBuilder containerBuilder)
    {
        containerBuilder.RegisterModule<FeatureFlagsRegistrar>();
        return containerBuilder;
    }
}
