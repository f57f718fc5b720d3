/*
 * Waits asynchronously until the resource named by resourceName, set up for the given execution
 * environments, reaches a ready state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.SandboxManagement;

public interface ISandboxWaiter
{
    Task WaitForReadyState(IEnumerable<ExecutionEnvironment> executionEnvironments, string resourceName);
}
