/*
 * Registers every type in the assembly holding IAssemblyAnchor under its interfaces, with a new
 * instance per resolve, and names the resolver "CocoaPodsDependencyResolver" to match
 * CocoaPodsResolveOptions.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.CocoaPods;

public sealed class CocoaPodsRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly)
            .AsImplementedInterfaces().InstancePerDependency();

        builder.RegisterType<CocoaPodsDependencyResolver>()
            .Named<IDependencyResolver>("CocoaPodsDependencyResolver");
    }
}
