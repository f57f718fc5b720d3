/*
 * Immutable bundle of executable name, argument string and optional environment variables that an
 * interceptor hands back; Deconstruct lets a caller unpack all three into locals in one statement,
 * as LocalCommandLineService.ExecuteCommand does.
 */
using System.Collections.Generic;

namespace Peldera.CommandLineExecution.Abstractions;

public sealed class AdaptedProcessInfo
{
    public AdaptedProcessInfo(string processName, string args, IDictionary<string, string>? environmentVariables = null)
    {
        ProcessName = processName;
        Args = args;
        EnvironmentVariables = environmentVariables;
    }

    public string ProcessName { get; }

    public string Args { get; }

    public IDictionary<string, string>? EnvironmentVariables { get; }

    public void Deconstruct(out string processName, out string args, out IDictionary<string, string>? environmentVariables)
    {
        processName = ProcessName;
        args = Args;
        environmentVariables = EnvironmentVariables;
    }
}
