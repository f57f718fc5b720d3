/*
 * Creates sandboxes, either from SandboxParameters or for the package managers of given execution
 * environments, each returning a string, and reads events for a named resource as a CommandResult.
 */
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.SandboxManagement
{
    public interface ISandboxCreator
    {
        public Task<string> CreateSandbox(SandboxParameters sandboxParameters);
        public Task<string> CreatePackageManagersSandbox(IEnumerable<ExecutionEnvironment>  executionEnvironments);
        public Task<CommandResult> GetSandboxEvents(string resourceName);
    }
}
