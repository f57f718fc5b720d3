/*
 * Registers the evaluator and context provider for every strategy. It then reads the configured
 * strategy at load time and adds exactly one backend module, Belvelio or Split.
 */
using Peldera.FeatureFlags;
using Peldera.FeatureFlags.Context;
using Autofac;
using Peldera.Infra;

namespace Peldera.FeatureFlags.Autofac;

public class FeatureFlagsRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<FeatureFlagsEvaluator>().As<IFeatureFlagsEvaluator>().SingleInstance();
        builder.RegisterType<FeatureFlagsEvaluationContextProvider>().As<IFeatureFlagsEvaluationContextProvider>().SingleInstance();
        var featureFlagsConfiguration = builder.RegisterConfiguration<IFeatureFlagsConfiguration>();
        // Any strategy other than Belvelio falls back to the Split modules.
        if (featureFlagsConfiguration.FeatureFlagStrategy == FeatureFlagStrategy.Belvelio)
        {
            builder.RegisterModule<CxFeatureFlagsRegistrar>();
            // Returning here keeps the Split module, with its own evaluator registration, out of a
            // Belvelio container.
            return;
        }
        builder.RegisterModule<SplitRegistrar>();
    }
}
