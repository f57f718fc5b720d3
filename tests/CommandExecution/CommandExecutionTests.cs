/*
 * Checks the exact strings the Docker and Kubernetes factories build, both for container names and
 * for exec commands wrapped in bash -c.
 */
using Peldera.SourceResolver.CommandExecution.Docker;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.CommandExecution.Kubernetes;
using Xunit;

namespace ScaResolver.Tests.CommandExecution;

public class CommandExecutionTests
{
    [Fact]
    public void DockerAndKubernetesFactoriesBuildExecCommandsAndContainerNames()
    {
        var docker = new DockerContainerNameFactory().GetContainerName(ExecutionEnvironment.Npm7, "rel-", "ab3x");
        Assert.Equal("rel-npm-ab3x", docker);
        // Each quote inside the command becomes '\'' so that it survives inside the single-quoted
        // bash -c argument, and the empty namespace and pod do not appear in the docker command.
        Assert.Equal("docker exec $(docker ps -q -f name='rel-npm-ab3x') bash -c 'npm ls '\\''x'\\'''",
            new DockerCommandsFactory().CreateExecuteCommand("", "", docker, "npm ls 'x'"));

        var kubernetes = new KubernetesContainerNameFactory();
        // Kubernetes names drop the suffix, leaving the prefix plus the lower-case environment
        // name.
        Assert.Equal("rel-gradlejdk17", kubernetes.GetContainerName(ExecutionEnvironment.GradleJdk17, "rel-", "ab3x"));
        // Lerna runs in npm's container.
        Assert.Equal(kubernetes.GetContainerName(ExecutionEnvironment.Npm7), kubernetes.GetContainerName(ExecutionEnvironment.Lerna));
        Assert.Equal("kubectl exec -n ns pod -c rel-npm -- bash -c 'npm ls'",
            new KubernetesCommandsFactory().CreateExecuteCommand("ns", "pod", "rel-npm", "npm ls"));
        // A namespace of only whitespace counts as none, so the -n option is left out.
        Assert.Equal("kubectl exec pod -c rel-npm -- bash -c 'npm ls'",
            new KubernetesCommandsFactory().CreateExecuteCommand(" ", "pod", "rel-npm", "npm ls"));
    }
}
