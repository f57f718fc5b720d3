/*
 * Turns a request for a non-default environment into one shell string: exports, then an optional
 * cd, then the command. The exec-command factory wraps that string, and the result runs on this
 * machine. The target is chosen from ContainerInitializer's static state, so that state must be
 * filled before the first such request.
 */
using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.CommandExecution.Container;

/// <summary>
/// Runs Default-environment requests on this machine and every other one inside its package
/// manager's container, through the exec command the platform's factories build: on Kubernetes in
/// this pod, or in the package-managers job once one was created.
/// </summary>
public sealed class ContainerCommandExecutor : ICommandExecutor
{
    private readonly LocalCommandExecutor _localCommandExecutor;
    private readonly IContainerCommandsFactory _containerCommandsFactory;
    private readonly IContainerNameFactory _containerNameFactory;
    private readonly IContainerConfig _containerConfig;
    private readonly IScanArgumentsProvider _scanArgumentsProvider;

    public ContainerCommandExecutor(ICommandLineService commandLineService, IContainerCommandsFactory containerCommandsFactory,
        IContainerNameFactory containerNameFactory, IContainerConfig containerConfig, IScanArgumentsProvider scanArgumentsProvider)
    {
        // Built here over the injected command line service, so both branches run through the same
        // local executor.
        _localCommandExecutor = new LocalCommandExecutor(commandLineService);
        _containerCommandsFactory = containerCommandsFactory;
        _containerNameFactory = containerNameFactory;
        _containerConfig = containerConfig;
        _scanArgumentsProvider = scanArgumentsProvider;
    }

    public Task<CommandResult> ExecuteCommand(CommandRequest request, CommandExecutionTimeout? timeout = null)
    {
        if (request.ExecutionEnvironment == ExecutionEnvironment.Default)
        {
            return _localCommandExecutor.ExecuteCommand(request, timeout);
        }

        // Produces one "export KEY=value; " per variable. Each value is passed through
        // WrapWithSingleQuotes while the key is left as is; with no variables the prefix is empty.
        var exports = string.Concat(request.EnvironmentVariables.Select(v => $"export {v.Key}={v.Value.WrapWithSingleQuotes()}; "));
        // Because of &&, the command does not run if the cd fails; a null or empty working
        // directory adds nothing.
        var changeDirectory = string.IsNullOrEmpty(request.WorkingDirectory) ? string.Empty : $"cd {request.WorkingDirectory.WrapWithSingleQuotes()} && ";
        var containerName = _containerNameFactory.GetContainerName(request.ExecutionEnvironment, ContainerInitializer.ReleaseName,
            _scanArgumentsProvider.GetScanArguments().InternalExecutionId);
        // A package-managers pod name switches the target to that job in the configured
        // package-managers namespace. Without one, the exec goes to this pod's own namespace and
        // name.
        var inJob = !string.IsNullOrEmpty(ContainerInitializer.PackageManagersPodName);
        var command = _containerCommandsFactory.CreateExecuteCommand(
            inJob ? _containerConfig.PackageManagersNamespace : ContainerInitializer.Namespace,
            inJob ? $"job/{ContainerInitializer.PackageManagersPodName}" : ContainerInitializer.Name,
            containerName, exports + changeDirectory + request.Command);
        // The exec command runs in the Default environment with no working directory, so it takes
        // the local branch above and cannot loop back here. The timeout covers the whole exec.
        return _localCommandExecutor.ExecuteCommand(new CommandRequest(string.Empty, command, ExecutionEnvironment.Default), timeout);
    }
}
