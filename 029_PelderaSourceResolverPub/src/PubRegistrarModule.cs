/*
 * Autofac module that registers the assembly's types under their implemented interfaces, with a
 * new instance on each resolve, and registers the resolver under its class name.
 */
using Autofac;

namespace Peldera.SourceResolver.Pub;

public sealed class PubRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes([typeof(IAssemblyAnchor).Assembly])
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<PubDependencyResolver>()
            .Named<PackageManagersDomain.DependencyResolution.IDependencyResolver>(nameof(PubDependencyResolver));
    }
}
