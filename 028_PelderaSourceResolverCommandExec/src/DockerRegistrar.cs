/*
 * Autofac module that registers the Docker command and container-name factories as single shared
 * instances under all interfaces each implements.
 */
using Autofac;
using Peldera.SourceResolver.CommandExecution.Abstractions;

namespace Peldera.SourceResolver.CommandExecution.Docker;

public sealed class DockerRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<DockerCommandsFactory>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<DockerContainerNameFactory>().AsImplementedInterfaces().SingleInstance();
    }
}
