/*
 * Contract for naming containers, either from the execution environment alone or from it combined
 * with a prefix and an internal execution id.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Abstractions;

public interface IContainerNameFactory
{
    string GetContainerName(ExecutionEnvironment environment);
    string GetContainerName(ExecutionEnvironment environment, string prefix, string internalExecutionId);
}
