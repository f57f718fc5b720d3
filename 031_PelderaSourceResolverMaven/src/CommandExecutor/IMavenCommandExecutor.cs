using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Maven.CommandExecutor;

/// <summary>
/// Contract for running Maven command lines and probing which Maven tooling is available in the
/// current environment.
/// </summary>
internal interface IMavenCommandExecutor : IExecutionEnvironmentInfoCommandExecutor
{
    /// <summary>
    /// Executes a command in the specified working directory.
    /// </summary>
    /// <param name="workingDirectory">The working directory</param>
    /// <param name="command">The command to execute.</param>
    /// <param name="environmentVariables">optional environment variables</param>
    /// <returns>The standard output of the command.</returns>
    Task<CommandResult> InvokeCliService(string workingDirectory, string command, IDictionary<string, string>? environmentVariables = null);

    /// <summary>
    /// Checks whether Maven is installed or not in the current environment.
    /// </summary>
    /// <returns>True if Maven is installed in the current environment, false otherwise.</returns>
    Task<bool> IsMavenInstalled();

    /// <summary>
    /// Checked separately from IsMavenInstalled, so a true result there does not imply the native
    /// API is available.
    /// </summary>
    Task<bool> IsNativeMavenApiInstalled();
}
