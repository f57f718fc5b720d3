/*
 * Pass-through interceptor that returns the executable, arguments and environment unchanged. Its
 * constructor is private, so the shared Instance is its only object; LocalCommandLineService falls
 * back to it when given no interceptor.
 */
using System.Collections.Generic;
using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.CommandLineExecution.Implementations;

public sealed class DefaultCommandExecutionInterceptor : ICommandExecutionInterceptor
{
    private DefaultCommandExecutionInterceptor()
    {
    }
    
    public AdaptedProcessInfo AdaptExecutionParams(string processName, string processArgs, IDictionary<string, string> environmentVariables) => 
        new AdaptedProcessInfo(processName, processArgs, environmentVariables);

    public static readonly ICommandExecutionInterceptor Instance = new DefaultCommandExecutionInterceptor();
}
