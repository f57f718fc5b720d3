/*
 * Autofac module that registers the Gradle assembly's types, the resolver under a name and the
 * fallback templates under keys.
 */
using Autofac;
using Peldera.SourceResolver.Gradle.Fallback.Templates;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Gradle;

public sealed class GradleRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Every type in this assembly is exposed under all the interfaces it implements, with a
        // new instance on each resolve.
        builder.RegisterAssemblyTypes(ThisAssembly).AsImplementedInterfaces().InstancePerDependency();
        // The name matches the one GradleResolveOptions passes to ResolveOptions, which lets
        // options be paired with this resolver.
        builder.RegisterType<GradleDependencyResolver>().Named<IDependencyResolver>(nameof(GradleDependencyResolver));
        // The fallback service picks its templates by class name.
        builder.RegisterType<CommonTemplate>().Keyed<IFallbackTemplate>(nameof(CommonTemplate));
        builder.RegisterType<AndroidTemplate>().Keyed<IFallbackTemplate>(nameof(AndroidTemplate));
        builder.RegisterType<MavenTemplate>().Keyed<IFallbackTemplate>(nameof(MavenTemplate));
    }
}
