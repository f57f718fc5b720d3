using Autofac;
using Autofac.Features.AttributeFilters;
using DormeVia.Storage.Abstractions;
using DormeVia.Storage.Abstractions.Null;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

namespace Peldera.SourceResolver.PackageManagersDomain;

public sealed class PackageManagersDomainRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // A new graph per resolver, so manifests resolved one after another never share nodes.
        builder.RegisterType<DependencyNodeManager>().As<IDependencyNodeManager>().InstancePerDependency();
        builder.RegisterType<DependencyResolutionService>().As<IDependencyResolutionService>().InstancePerDependency();
        builder.RegisterType<JsonParser>().As<IJsonFileParser>();
        builder.RegisterType<ConfigurationManager.Legacy.ConfigurationFileProvider>().As<ConfigurationManager.Legacy.IConfigurationFileProvider>();
        builder.RegisterType<ProxyBuilder.ProxyBuilder>().As<IProxyBuilder>();
        builder.RegisterType<StoreScanFiles.StoreScanFiles>().As<IStoreScanFiles>().WithAttributeFiltering();
        // Manifests are uploaded only in cloud mode, whose host registers its own "MANIFESTS" storage
        // after this one; elsewhere nothing is stored.
        builder.RegisterType<NullStorageClient>().Keyed<IStorageClient>("MANIFESTS");
    }
}
