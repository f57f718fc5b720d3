using Peldera.CommandLineExecution.Implementations;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Docker;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.CommandExecution.Kubernetes;
using Peldera.SourceResolver.Infrastructure;
using ScaResolver.Tests.Libraries;
using Xunit;

namespace ScaResolver.Tests.CommandExecution;

public class CommandExecutionTests
{
    private readonly LocalCommandExecutor _executor = new(new LocalCommandLineService(new TestLogger()));

    [Fact]
    public void DockerAndKubernetesFactoriesBuildExecCommandsAndContainerNames()
    {
        var docker = new DockerContainerNameFactory().GetContainerName(ExecutionEnvironment.Npm7, "rel-", "ab3x");
        Assert.Equal("rel-npm-ab3x", docker);
        Assert.Equal("docker exec $(docker ps -q -f name='rel-npm-ab3x') bash -c 'npm ls '\\''x'\\'''",
            new DockerCommandsFactory().CreateExecuteCommand("", "", docker, "npm ls 'x'"));

        var kubernetes = new KubernetesContainerNameFactory();
        Assert.Equal("rel-gradlejdk17", kubernetes.GetContainerName(ExecutionEnvironment.GradleJdk17, "rel-", "ab3x"));
        // Lerna runs in npm's container.
        Assert.Equal(kubernetes.GetContainerName(ExecutionEnvironment.Npm7), kubernetes.GetContainerName(ExecutionEnvironment.Lerna));
        Assert.Equal("kubectl exec -n ns pod -c rel-npm -- bash -c 'npm ls'",
            new KubernetesCommandsFactory().CreateExecuteCommand("ns", "pod", "rel-npm", "npm ls"));
        Assert.Equal("kubectl exec pod -c rel-npm -- bash -c 'npm ls'",
            new KubernetesCommandsFactory().CreateExecuteCommand(" ", "pod", "rel-npm", "npm ls"));
    }

    [Fact]
    public void ExecutionEnvironmentsAreValuesNamedByImage()
    {
        Assert.Equal("Npm:7", (string)ExecutionEnvironment.Npm7);
        Assert.NotEqual(ExecutionEnvironment.Npm7, ExecutionEnvironment.Lerna);
        Assert.Contains(ExecutionEnvironment.CocoaPods, Enumeration.GetAll<ExecutionEnvironment>());
        Assert.DoesNotContain(Enumeration.GetAll<ExecutionEnvironment>(), e => e == ExecutionEnvironment.Default && e.AllocateEnvironment);
    }

    [Fact]
    public async Task LocalExecutorRunsWithProcessAndRequestEnvironment()
    {
        var env = new Dictionary<string, string> { ["GREETING"] = "hi" };
        var result = await _executor.ExecuteCommand(new CommandRequest("", "echo \"$GREETING  from $HOME\"", env, ExecutionEnvironment.Default));

        Assert.True(result.Success);
        Assert.Equal(0, result.ExitCode);
        Assert.Equal($"hi  from {Environment.GetEnvironmentVariable("HOME")}", result.Output);
    }

    [Fact]
    public async Task FailingCommandIsNotSuccessful()
    {
        var result = await _executor.ExecuteCommand(new CommandRequest("./", "echo oops >&2; exit 3", ExecutionEnvironment.Default), new CommandExecutionTimeout());

        Assert.False(result.Success);
        Assert.Equal(3, result.ExitCode);
        Assert.Equal("oops", result.Error);
    }
}
