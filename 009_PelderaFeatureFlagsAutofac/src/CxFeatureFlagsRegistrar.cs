/*
 * Wires the Belvelio path. A gRPC feature-flag client with a resilience pipeline is built in a
 * Microsoft service collection and copied into Autofac. The context evaluator is then registered
 * as a singleton.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Peldera.FeatureFlags.Autofac;
using Peldera.FeatureFlags.CxFeatureFlags;
using Peldera.Infra;
using Microsoft.Extensions.DependencyInjection;

namespace Peldera.FeatureFlags.Autofac;

public class CxFeatureFlagsRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        var featureFlagsConfiguration = builder.RegisterConfiguration<IFeatureFlagsConfiguration>();
        var serviceCollection = new ServiceCollection();
        serviceCollection
            .AddGrpcClient<FeatureFlagService.FeatureFlagServiceClient>(options =>
            {
                options.Address = new Uri(featureFlagsConfiguration.BelvelioFeatureFlagServiceAddress);
            })
            .AddStandardResilienceHandler(options =>
            {
                // Exponential backoff from a 1 s base waits about 1, 2 and 4 s. The 30 s total
                // timeout can still cut retries short when attempts approach their 10 s cap.
                options.Retry.MaxRetryAttempts = 3;
                options.Retry.Delay = TimeSpan.FromSeconds(1);
                options.Retry.BackoffType = Polly.DelayBackoffType.Exponential;
                options.CircuitBreaker.SamplingDuration = TimeSpan.FromSeconds(30);
                options.AttemptTimeout.Timeout = TimeSpan.FromSeconds(10);
                options.TotalRequestTimeout.Timeout = TimeSpan.FromSeconds(30);
            });
        // Copies the client registrations into Autofac so they can be resolved from the container.
        builder.Populate(serviceCollection);
        builder.RegisterType<CxFeatureFlagsEvaluator>().As<IContextFeatureFlagsEvaluator>().SingleInstance();
    }
}
