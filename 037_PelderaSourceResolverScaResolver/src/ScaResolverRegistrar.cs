using Autofac;
using DistributedCache;
using DormeVia.Storage.Abstractions;
using DormeVia.Storage.Abstractions.Null;
using MediatR;
using Peldera.CommandLineExecution.Autofac;
using Peldera.Distributed.Cache;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using Peldera.SourceResolver.ResultsManagement.Redis;
using Peldera.SourceResolver.ScaResolver.ManifestFiles;
using ScaAppClient.ServiceClients.BrimeDorProjects;

namespace Peldera.SourceResolver.ScaResolver;

/// <summary>
/// The resolver as the command-line tool runs it: commands run on this machine, files are stored
/// nowhere but remembered as the scan's manifests, and the cloud's servers are stood in for.
/// </summary>
public sealed class ScaResolverRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterModule<SourceResolverRegistrar>();

        builder.RegisterType<Mediator>().As<IMediator>();
        builder.RegisterLocalCommandLineService();
        builder.RegisterType<LocalCommandExecutor>().As<ICommandExecutor>();

        builder.RegisterType<ManifestFilesContextProvider>().As<IManifestFilesContextProvider>().SingleInstance();
        builder.RegisterDecorator<ManifestFilesRecorder, IStoreScanFiles>();
        builder.RegisterType<NullStorageClient>().As<IStorageClient>();
        builder.RegisterType<NullPreSignedUrlGenerator>().As<IPreSignedUrlGenerator>();
        builder.RegisterType<InMemoryDistributedCacheProvider>().As<IDistributedCacheProvider>().SingleInstance();
        builder.RegisterType<InMemoryRedisCachePublisher>().As<IRedisCachePublisher>().SingleInstance();
        builder.RegisterType<BrimeDorProjectsClient>().As<IBrimeDorProjectsClient>();
    }
}
