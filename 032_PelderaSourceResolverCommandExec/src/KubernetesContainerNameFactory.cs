/*
 * Derives Kubernetes container names from an execution environment.
 */
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Kubernetes;

public sealed class KubernetesContainerNameFactory : BaseContainerNameFactory
{
    public override string GetContainerName(ExecutionEnvironment environment, string prefix, string internalExecutionId)
    {
        // Only the base name is lowercased. The prefix is kept as passed, and internalExecutionId
        // has no effect on the result.
        return prefix + base.GetContainerName(environment).ToLower();
    }
}
