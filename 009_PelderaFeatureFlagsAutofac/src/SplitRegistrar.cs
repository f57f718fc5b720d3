/*
 * Registers the Split backend as singletons: the initializer, the client factory and the context
 * evaluator.
 */
using Autofac;
using Peldera.FeatureFlags.Split;

namespace Peldera.FeatureFlags.Autofac;

public class SplitRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Exposing it as IStartable makes Autofac call Start when the container is built, which
        // blocks on Split initialization.
        builder
            .RegisterType<FeatureFlagsStartable>()
            .AsSelf()
            .As<IStartable>()
            .SingleInstance();

        builder.RegisterType<SplitInitializer>()
            .As<IFeatureFlagsInitializer>()
            .SingleInstance();
        builder.RegisterType<SplitClientFactory>()
            .As<ISplitClientFactory>()
            .SingleInstance();
        builder.RegisterType<SplitEvaluator>()
            .As<IContextFeatureFlagsEvaluator>()
            .SingleInstance();
    }
}
