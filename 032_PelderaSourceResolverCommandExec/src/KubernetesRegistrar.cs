/*
 * Autofac module that registers the Kubernetes command factory and the Kubernetes container-name
 * factory.
 */
using Autofac;
using Peldera.SourceResolver.CommandExecution.Abstractions;

namespace Peldera.SourceResolver.CommandExecution.Kubernetes;

public sealed class KubernetesRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Registered under its interfaces rather than its concrete type, and shared as one
        // instance. Callers resolve IContainerCommandsFactory.
        builder.RegisterType<KubernetesCommandsFactory>()
            .AsImplementedInterfaces().SingleInstance();
            
        builder.RegisterType<KubernetesContainerNameFactory>()
            .AsImplementedInterfaces().SingleInstance();
    }
}
