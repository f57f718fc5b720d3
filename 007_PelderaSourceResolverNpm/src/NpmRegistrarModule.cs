/*
 * Autofac module that wires up the npm resolver's services, each created anew on every resolve.
 */
using Autofac;
using Peldera.SourceResolver.Npm.Services;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Npm;

public sealed class NpmRegistrarModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Every type in the assembly holding IAssemblyAnchor is registered under all the
        // interfaces it implements.
        builder
            .RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // Besides its interface registrations, each implementation also gets a key, so a consumer
        // can ask for one specific INpmService or INpmCommandProvider.
        builder.RegisterType<NpmService>()
            .AsImplementedInterfaces()
            .InstancePerDependency()
            .Keyed<INpmService>("NpmService");

        builder.RegisterType<NpmPartialResultFallbackService>()
            .AsImplementedInterfaces()
            .InstancePerDependency()
            .Keyed<INpmService>("NpmPartialResultFallbackService");

        builder.RegisterType<Npm6CommandProvider>()
            .AsImplementedInterfaces()
            .InstancePerDependency()
            .Keyed<INpmCommandProvider>("Npm6CommandProvider");

        builder.RegisterType<Npm7CommandProvider>()
            .AsImplementedInterfaces()
            .InstancePerDependency()
            .Keyed<INpmCommandProvider>("Npm7CommandProvider");

        // These two are named registrations only, with Autofac's default per-dependency lifetime.
        builder.RegisterType<NpmCommandExecutor>().Named<INpmCommandExecutor>("NpmCommandExecutor");
        builder.RegisterType<NpmDependencyResolver>().Named<IDependencyResolver>("NpmDependencyResolver");
    }
}
