/*
 * Derives a container name from an execution environment's text by keeping everything before the
 * first colon. Subclasses supply the overload that also takes a prefix and an execution id.
 */
using System;
using System.Linq;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Abstractions;

public abstract class BaseContainerNameFactory: IContainerNameFactory
{
    public abstract string GetContainerName(ExecutionEnvironment environment, string prefix, string internalExecutionId);
    
    public string GetContainerName(ExecutionEnvironment environment)
    {
        var executionEnvironment = environment.ToString();
        // For example, "alpha:beta" yields "alpha", while text with no colon comes back whole.
        var containerName = executionEnvironment
            .Split(':')
            .FirstOrDefault() ?? executionEnvironment;
            
        return containerName ?? "";
    }
}
