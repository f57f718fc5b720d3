/*
 * Polls the sandbox with kubectl until every container reports ready, or until a configured time
 * budget runs out, and throws if readiness was never seen. WaitForReadyState delegates to
 * WaitForSandboxToStart. That method picks one of two queries: a job-label query in the package
 * managers namespace when ContainerInitializer.PackageManagersPodName is set, or a plain pod query
 * by ContainerInitializer.Name otherwise. It reruns the query at a fixed delay. IsContainersReady
 * parses the space-separated readiness flags that kubectl prints. The static ContainerInitializer
 * names are read when polling starts, so they must be set before waiting.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.SandboxManagement.Kubernetes;

public sealed class SandboxWaiter : ISandboxWaiter
{
    private readonly ICommandExecutor _commandExecutor;
    private readonly IContainerConfig _containerConfig;
    private readonly IExtendedLogger _logger;

    private readonly int _maximumWaitTimeForSandbox;
    private readonly int _delayTimeInSeconds;

    public SandboxWaiter(IExtendedLogger logger,
        ICommandExecutor commandExecutor,
        ISourceResolverConfiguration sourceResolverConfiguration,
        IContainerConfig containerConfig)
    {
        _maximumWaitTimeForSandbox = sourceResolverConfiguration.SandboxMaximumWaitTime;
        _delayTimeInSeconds = sourceResolverConfiguration.SandboxDelayTimeInSeconds;
        _commandExecutor = commandExecutor;
        _containerConfig = containerConfig;
        _logger = logger;
    }

    /// <summary>
    /// Returns normally once a poll reports all containers ready; otherwise throws a plain
    /// Exception after the last attempt.
    /// </summary>
    public async Task WaitForReadyState(IEnumerable<ExecutionEnvironment> executionEnvironments, string resourceName)
    {
        var isSandboxStarted = await WaitForSandboxToStart();
        if (!isSandboxStarted)
        {
            throw new Exception("Something went wrong while waiting for the sandbox to boot.");
        }
    }

    private async Task<bool> WaitForSandboxToStart()
    {
        var hasPackageManagersSandbox = !string.IsNullOrWhiteSpace(ContainerInitializer.PackageManagersPodName);
        var command = hasPackageManagersSandbox
            ? $"kubectl get pods -l job-name={ContainerInitializer.PackageManagersPodName} -n {_containerConfig.PackageManagersNamespace} -o jsonpath=\"{{..status.containerStatuses..ready}}\""
            : $"kubectl get pods {ContainerInitializer.Name} -o jsonpath=\"{{..status.containerStatuses..ready}}\"";
        // Integer division sets the attempt count. For example, 300 / 10 gives 30 attempts about
        // 10 s apart. A budget smaller than the delay gives 0 attempts and an immediate false, and
        // a zero delay divides by zero.
        var maxIterations = _maximumWaitTimeForSandbox / _delayTimeInSeconds;

        for (int i = 0; i < maxIterations; ++i)
        {
            var result = await _commandExecutor.ExecuteCommand(
                new CommandRequest("./", command, ExecutionEnvironment.Default){Root = true});

            // Only the first attempt logs the command and its result, so later polls stay quiet.
            if (i == 0)
            {
                _logger.Info($"Executed command to wait for sandbox readiness.",
                    new { Command = command, Result = result });
            }

            if (IsContainersReady(result))
            {
                return true;
            }

            // Seconds are converted to milliseconds; the loop waits only after a check that was
            // not ready.
            await Task.Delay(_delayTimeInSeconds * 1000);
        }

        return false;
    }

    private bool IsContainersReady(CommandResult result)
    {
        if (!result.Success)
        {
            return false;
        }

        // The container response contains the ready status of each container (true/false). i.e for 4 containers:
        // true true true false

        var parts = result.Output.Split(" ");

        foreach (var part in parts)
        {
            // Any token other than true or false (case-insensitive) counts as not ready, including
            // the single empty token from empty output. For example, 'true true false' fails on
            // its third token.
            if (!bool.TryParse(part, out var isReady) || !isReady)
            {
                _logger.Info("Job not ready.", result);
                return false;
            }
        }

        _logger.Info("Job is ready.");
        return true;
    }
}
