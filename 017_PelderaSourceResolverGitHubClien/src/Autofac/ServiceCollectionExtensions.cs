/*
 * Registers the GitHub client balancer with Autofac: the configuration interface is bound first,
 * then a module registers every type in the assembly holding IAssemblyAnchor under all its
 * implemented interfaces.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Peldera.Infra;
using Peldera.SourceResolver.GitHubClientBalancer.Configuration;

namespace Peldera.SourceResolver.GitHubClientBalancer.Autofac
{
    public static class GitHubClientBalancerAutofacExtensions
    {
        public static ContainerBuilder RegisterGithubClientBalancer(this ContainerBuilder builder)
        {
            builder.RegisterConfiguration<IGitHubClientBalancerConfiguration>();
            builder.RegisterModule<GitHubClientBalancerRegistrar>();
            
            return builder;
        }
    }
    
    [SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", 
         Justification = "False positive")]
    public sealed class GitHubClientBalancerRegistrar : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The builder is checked before use because Autofac passes it in when the module
            // loads.
            Ensure.NotNull(nameof(builder), builder);

            // InstancePerDependency means each resolve gets a fresh instance, so this registration
            // shares no instance between consumers.
            builder.RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly)
                   .AsImplementedInterfaces()
                   .InstancePerDependency();
        }
    }
}
