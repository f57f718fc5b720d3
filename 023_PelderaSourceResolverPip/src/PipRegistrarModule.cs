/*
 * Registers the pip resolver's types with Autofac. A blanket assembly scan comes first, then named
 * resolvers and keyed resolution services that are looked up by string.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.Pip.DependencyResolution;

namespace Peldera.SourceResolver.Pip;

public sealed class PipRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Every type in the assembly holding IAssemblyAnchor is exposed under all its interfaces,
        // with a new instance on each resolve.
        builder.RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly)
            .AsImplementedInterfaces().InstancePerDependency();

        // Resolvers are picked by the resolver name in their options, and each picks its resolution service by key.
        builder.RegisterType<PipRequirementsDependencyResolver>()
            .Named<IDependencyResolver>("PipRequirementsDependencyResolver");
        builder.RegisterType<PipSetupToolsDependencyResolver>()
            .Named<IDependencyResolver>("PipSetupToolsDependencyResolver");
        // These keys have to match the strings the resolvers ask for.
        builder.RegisterType<RequirementsResolution>().Keyed<IPipResolutionService>("RequirementsResolution");
        builder.RegisterType<SetupToolsResolution>().Keyed<IPipResolutionService>("SetupToolsResolution");
    }
}
