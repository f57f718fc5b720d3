/*
 * Autofac module that wires up the source resolver's services. Load first scans the assembly
 * holding IAssemblyAnchor and registers its types by interface. It skips a set of executors,
 * template managers and sandbox waiters, which are registered separately so the right variant can
 * be chosen. Helper methods then read configuration from environment variables while the container
 * is built. They use it to pick between Kubernetes and Docker sandbox types, to add an optional
 * command executor decorator, and to register scan time prediction services.
 */
using System.Threading;
using Autofac;
using Peldera.Infra;
using Peldera.SourceResolver.CocoaPods;
using Peldera.SourceResolver.DeltaScan;
using Peldera.SourceResolver.ElasticClient;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.Docker;
using Peldera.SourceResolver.CommandExecution.Decorators;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Gradle;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.Interfaces.DeltaScan;
using Peldera.SourceResolver.Interfaces.ElasticClient;
using Peldera.SourceResolver.Interfaces.PredictScanTime;
using Peldera.SourceResolver.CommandExecution.Kubernetes;
using Peldera.SourceResolver.Npm;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Services;
using Peldera.SourceResolver.Pip;
using Peldera.SourceResolver.PredictScanTime;
using Peldera.SourceResolver.Pub;
using Peldera.SourceResolver.SandboxManagement;
using Peldera.SourceResolver.SandboxManagement.Kubernetes;
using Peldera.SourceResolver.ScanResults;
using Docker = Peldera.SourceResolver.SandboxManagement.Docker;
using Kubernetes = Peldera.SourceResolver.SandboxManagement.Kubernetes;

namespace Peldera.SourceResolver;

public sealed class SourceResolverRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Any component asking for a CancellationToken receives CancellationToken.None, so tokens
        // injected through the container never signal cancellation.
        builder
            .Register(_ => CancellationToken.None)
            .As<CancellationToken>();

        // Each excluded type has a Kubernetes or Docker counterpart or a conditional registration
        // below; letting the scan register them too would bind both variants to the same
        // interfaces. Every scanned type gets a new instance per resolve.
        builder.RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .Except<CloudScanExecutor>()
            .Except<ContainerCommandExecutor>()
            .Except<Kubernetes.SecureTemplateManager>()
            .Except<Kubernetes.TemplateManager>()
            .Except<Kubernetes.SandboxWaiter>()
            .Except<Docker.SecureTemplateManager>()
            .Except<Docker.TemplateManager>()
            .Except<Docker.SandboxWaiter>()
            .InstancePerDependency();

        RegisterSandboxTemplate(builder);

        // Autofac checks IfNotRegistered against registrations made before this one, so
        // CloudScanExecutor is added only when nothing earlier, for instance a type found by the
        // assembly scan, already provides IScanExecutor.
        builder.RegisterType<CloudScanExecutor>()
            .AsImplementedInterfaces()
            .IfNotRegistered(typeof(IScanExecutor));

        RegisterPackageManagers(builder);
        RegisterScanResultsClient(builder);
        RegisterDeltaScan(builder);

        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<FolderAnalysisRegistrar>();
        RegisterCommandOutput(builder);
        RegisterScanTimePredictor(builder);
    }

    private static void RegisterPackageManagers(ContainerBuilder builder)
    {

        builder.RegisterModule<NpmRegistrarModule>();
        builder.RegisterModule<PipRegistrarModule>();
        builder.RegisterModule<GradleRegistrarModule>();
        builder.RegisterModule<CocoaPodsRegistrarModule>();
        builder.RegisterModule<PubRegistrarModule>();

        builder.RegisterType<RegistriesConfiguration>().As<IRegistriesConfiguration>();

        builder.RegisterModule<PackageManagersDomainRegistrar>();
    }

    private static void RegisterScanResultsClient(ContainerBuilder builder)
    {
        builder.RegisterType<ScanResultsProvider>()
            .As<IScanResultsProvider>();

        // The decorator wraps the ScanResultsProvider registered just above, so anything resolving
        // IScanResultsProvider, including ScanResultsClient, receives the decorated instance.
        builder.RegisterDecorator<ScanResultsObfuscator, IScanResultsProvider>();

        builder.RegisterType<ScanResultsClient>()
            .As<IScanResultsClient>();
    }

    private static void RegisterDeltaScan(ContainerBuilder builder)
    {
        builder.RegisterType<DeltaScanAnalyzer>().As<IDeltaScanAnalyzer>();
        builder.RegisterType<DeltaScanResolverClient>().As<IDeltaScanResolverClient>();
        builder.RegisterType<DeltaScanResolverPublicClient>().As<IDeltaScanResolverPublicClient>();
    }

    private static void RegisterCommandOutput(ContainerBuilder builder)
    {
        // The storage setting is read once while the container is built; changing the environment
        // variable afterwards has no effect until the container is rebuilt.
        var storageConfig = ConfigurationProvider.LoadFromEnvironmentVariables<IStorageConfig>();
        if (!storageConfig.EnableCommandOutputStorage)
        {
            return;
        }

        // When enabled, every ICommandExecutor resolution, including the ContainerCommandExecutor
        // registered in RegisterSandboxTemplate, is wrapped by this decorator.
        builder.RegisterDecorator<WriteToS3, ICommandExecutor>();
    }

    private static void RegisterScanTimePredictor(ContainerBuilder builder)
    {
        var elasticConfig = ConfigurationProvider.LoadFromEnvironmentVariables<IElasticConfig>();

        // The loaded configuration object is shared as a single instance under every interface it
        // implements.
        builder.Register(_ => elasticConfig)
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<ScaElasticClient>()
            .As<IScaElasticClient>();

        builder.RegisterType<PredictScanTimeService>()
            .As<IPredictScanTimeService>();
    }

    private static void RegisterSandboxTemplate(ContainerBuilder builder)
    {
        // Container settings are registered as the loaded instance itself, so the IsKubernetes
        // value that picks the branch below is the same one consumers receive.
        var containerConfig = ConfigurationProvider.LoadFromEnvironmentVariables<IContainerConfig>();

        builder.RegisterInstance(containerConfig);
        builder.RegisterConfiguration<IDebuggerConfiguration>();
        builder.RegisterConfiguration<IPackageManagerImagesConfiguration>();
        builder.RegisterType<ExecutionEnvironmentDataProvider>().As<IExecutionEnvironmentDataProvider>();
        // ContainerCommandExecutor is excluded from the assembly scan and registered here only as
        // ICommandExecutor.
        builder.RegisterType<ContainerCommandExecutor>().As<ICommandExecutor>();

        // Exactly one branch runs, so only the Kubernetes or only the Docker implementations of
        // the template managers and sandbox waiter are bound; the Kubernetes branch also adds
        // environment and Kubernetes configuration.
        if (containerConfig.IsKubernetes)
        {
            builder.RegisterType<Kubernetes.TemplateManager>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<Kubernetes.SecureTemplateManager>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<Kubernetes.SandboxWaiter>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterConfiguration<IEnvironmentConfiguration>();
            builder.RegisterConfiguration<IKubernetesConfiguration>();
            builder.RegisterModule<KubernetesRegistrar>();
        }
        else
        {
            builder.RegisterType<Docker.TemplateManager>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<Docker.SecureTemplateManager>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<Docker.SandboxWaiter>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterModule<DockerRegistrar>();
        }

        // Registered as its concrete type only, so consumers must depend on TemplateManagerFactory
        // itself rather than on an interface.
        builder.RegisterType<TemplateManagerFactory>()
            .InstancePerDependency();
    }
}
