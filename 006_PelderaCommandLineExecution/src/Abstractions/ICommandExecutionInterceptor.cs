/*
 * Hook that may rewrite the executable, arguments and environment before a shell command runs.
 */
using System.Collections.Generic;

namespace Peldera.CommandLineExecution.Abstractions;

public interface ICommandExecutionInterceptor
{
    AdaptedProcessInfo AdaptExecutionParams(string processName, string processArgs, IDictionary<string, string>? environmentVariables);
}
