/*
 * Waits until Docker reports, for one compose project, at least as many running containers as
 * there are requested execution environments. WaitForReadyState returns at once for a blank
 * project name or an empty environment list. Otherwise it calls WaitForContainersToStart, which
 * checks the name and then repeatedly runs a filtered `docker ps`. AreContainersReady counts the
 * returned container IDs. If the attempts run out, WaitForReadyState throws.
 */
using System.Text.RegularExpressions;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.SandboxManagement.Docker;

public sealed class SandboxWaiter : ISandboxWaiter
{
    /// <summary>
    /// The name must start with a letter or digit, followed only by letters, digits, '_', '.' or
    /// '-', because it is interpolated straight into the command string.
    /// </summary>
    private static readonly Regex ProjectNamePattern = new("^[a-zA-Z0-9][a-zA-Z0-9_.-]*$", RegexOptions.Compiled);

    private readonly ICommandExecutor _commandExecutor;
    private readonly IExtendedLogger _logger;
    private readonly int _maximumWaitTimeForSandbox;
    private readonly int _delayTimeInSeconds;

    public SandboxWaiter(
        ICommandExecutor commandExecutor,
        IExtendedLogger logger,
        ISourceResolverConfiguration sourceResolverConfiguration)
    {
        _commandExecutor = commandExecutor;
        _logger = logger;
        _maximumWaitTimeForSandbox = sourceResolverConfiguration.SandboxMaximumWaitTime;
        _delayTimeInSeconds = sourceResolverConfiguration.SandboxDelayTimeInSeconds;
    }

    public async Task WaitForReadyState(IEnumerable<ExecutionEnvironment> executionEnvironments, string resourceName)
    {
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return;
        }

        // Each environment counts as one expected container, duplicates included.
        var expectedCount = executionEnvironments.Count();
        if (expectedCount == 0)
        {
            return;
        }

        var isReady = await WaitForContainersToStart(resourceName, expectedCount);
        if (!isReady)
        {
            throw new Exception("Something went wrong while waiting for the package managers to start.");
        }
    }

    private async Task<bool> WaitForContainersToStart(string projectName, int expectedCount)
    {
        if (!ProjectNamePattern.IsMatch(projectName))
        {
            _logger.Info("Invalid project name for package managers readiness check.");
            return false;
        }

        var command = $"docker ps -q --filter label=com.docker.compose.project={projectName} --filter status=running";
        // Integer division gives the number of attempts, e.g. 60 / 5 = 12. A maximum wait shorter
        // than the delay gives zero attempts, so the method returns false without running the
        // command.
        var maxIterations = _maximumWaitTimeForSandbox / _delayTimeInSeconds;

        for (int i = 0; i < maxIterations; i++)
        {
            // With -q, `docker ps` prints one container ID per line.
            var result = await _commandExecutor.ExecuteCommand(new CommandRequest("./", command, ExecutionEnvironment.Default), null);
            // Only the first attempt is logged, which keeps repeated polls out of the log.
            if (i == 0)
            {
                _logger.Info("Executed command to wait for package managers readiness.", new { command, result });
            }

            if (AreContainersReady(result, expectedCount))
            {
                return true;
            }

            // The pause also follows the final failed check before false is returned.
            await Task.Delay(_delayTimeInSeconds * 1000);
        }

        return false;
    }

    private bool AreContainersReady(CommandResult result, int expectedCount)
    {
        if (!result.Success)
        {
            return false;
        }

        // Counts non-empty lines, so "a1\nb2\n" gives 2. Any count at or above the expected number
        // counts as ready.
        var runningCount = result.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length;
        
        if (runningCount < expectedCount)
        {
            _logger.Info($"Package managers not ready. {runningCount}/{expectedCount} running.", result);
            return false;
        }

        _logger.Info("Package managers are ready.");
        return true;
    }
}
