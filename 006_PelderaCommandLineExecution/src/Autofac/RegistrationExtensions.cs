/*
 * Registers the local command-line service and its process manager with either Autofac or
 * Microsoft dependency injection. The IExtendedLogger that LocalCommandLineService requires is not
 * registered here.
 */
using Autofac;
using Autofac.Builder;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.CommandLineExecution.Implementations;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Peldera.CommandLineExecution.Autofac;

public static class RegistrationExtensions
{
    public static IRegistrationBuilder<LocalCommandLineService, ConcreteReflectionActivatorData, SingleRegistrationStyle> RegisterLocalCommandLineService(this ContainerBuilder builder)
    {
        builder
            .RegisterType<ProcessManager>()
            .AsImplementedInterfaces()
            .AsSelf();

        // Returning this builder lets the caller chain a lifetime or other options onto the
        // service registration.
        return builder
            .RegisterType<LocalCommandLineService>()
            .AsImplementedInterfaces()
            .AsSelf();
    }
    
    public static ServiceCollection UseLocalCommandLineService(this ServiceCollection services)
    {
        // TryAddSingleton leaves any earlier registration for the same interface in place.
        services.TryAddSingleton<IProcessManager, ProcessManager>();
        services.TryAddSingleton<ICommandLineService, LocalCommandLineService>();
        return services;
    }
}
