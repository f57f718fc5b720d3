/*
 * Starts a process with extra environment variables and passes each line of redirected output or
 * error to a callback, returning null when nothing started.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Peldera.CommandLineExecution.Abstractions;

public interface IProcessManager
{
    Process? ExecuteProcess(
        string workingDirectory, 
        string processName, 
        string args, 
        IDictionary<string, string>? environmentVariables,
        Action<object, DataReceivedEventArgs> outputCallback, 
        Action<object, DataReceivedEventArgs> errorCallback);
}
