/*
 * Forms Docker container names as the prefix, then the lower-cased base name for the environment,
 * a hyphen, and the internal execution id.
 */
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Docker;

public sealed class DockerContainerNameFactory : BaseContainerNameFactory
{
    public override string GetContainerName(ExecutionEnvironment environment, string prefix, string internalExecutionId)
    {
        return $"{prefix}{base.GetContainerName(environment).ToLower()}-{internalExecutionId}";
    }
}
