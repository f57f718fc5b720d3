/*
 * Autofac module that registers the resolver's infrastructure with three lifetimes. The scan-state
 * holders are single instances shared by every lifetime scope. The cancellation provider is one
 * per lifetime scope, so each scan scope gets its own timeout. Most other services take Autofac's
 * default of a new instance per resolve.
 */
using System.IO.Abstractions;
using Autofac;
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.DeltaScanContextConfiguration;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.Infrastructure;

public sealed class InfrastructureRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // The scan settings builder writes these holders and classes resolved in a scan's own
        // lifetime scope read them, so all of them share one instance.
        builder.RegisterType<ScanArgumentsProvider>().As<IScanArgumentsProvider>().SingleInstance();
        builder.RegisterType<ProjectContextProvider>().As<IProjectContextProvider>().SingleInstance();
        builder.RegisterType<UserContextProvider>().As<IUserContextProvider>().SingleInstance();
        builder.RegisterType<FeatureFlagsProvider>().As<IFeatureFlagsProvider>().SingleInstance();
        builder.RegisterType<DeltaScanContextProvider>().As<IDeltaScanContextProvider>().SingleInstance();

        // Per lifetime scope: a scan resolved in its own scope gets a fresh token context, and
        // every component within that scope shares it.
        builder.RegisterType<CancellationTokenProvider>().As<ICancellationTokenProvider>().InstancePerLifetimeScope();
        // No lifetime is given here or on the lines below, so Autofac builds a new instance on
        // each resolve.
        builder.RegisterType<SourceResolverContextProvider>().As<ISourceResolverContextProvider>();
        builder.RegisterType<ExecutionTimeCollector>().As<IExecutionTimeCollector>();
        builder.RegisterType<ResultsDataCollector>().As<IResultsDataCollector>();
        builder.RegisterType<ExecutionEnvironmentCollector>().As<IExecutionEnvironmentCollector>();
        builder.RegisterType<CustomConverter>().As<ICustomConverter>();
        builder.RegisterType<OperatingSystemProvider>().As<IOperatingSystemProvider>();
        builder.RegisterType<EmbeddedResourceProvider>().As<IEmbeddedResourceProvider>();
        // Fully qualified because, inside this namespace, FileSystem would name the project's own
        // FileSystem namespace instead of the type.
        builder.RegisterType<System.IO.Abstractions.FileSystem>().As<IFileSystem>().SingleInstance();
        // The Peldera.Infra configuration registration supplies IStorageConfig; it has no
        // implementing class of its own here.
        builder.RegisterConfiguration<IStorageConfig>();
    }
}
