/*
 * Default launcher: builds a ProcessStartInfo with no shell or window, lays the caller's
 * environment variables over the inherited ones, starts the process, streams redirected lines into
 * the callbacks as they arrive and blocks until the process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Peldera.CommandLineExecution.Abstractions;

public class ProcessManager : IProcessManager
{
    public Process? ExecuteProcess(
        string workingDirectory, 
        string processName, 
        string args, 
        IDictionary<string, string>? environmentVariables, 
        Action<object, DataReceivedEventArgs> outputCallback, 
        Action<object, DataReceivedEventArgs> errorCallback)
    {
        var startInfo = new ProcessStartInfo
        {
            WorkingDirectory = workingDirectory,
            FileName = processName,
            Arguments = args,
            RedirectStandardError = errorCallback != null,
            RedirectStandardOutput = outputCallback != null,
            CreateNoWindow = true,
            UseShellExecute = false
        };
        
        AddUserEnvironmentVariables(startInfo, environmentVariables);
        
        var process = Process.Start(startInfo);

        if (process == null)
        {
            // Process.Start can return null when no new process was started; callers treat null as
            // a failed launch.
            return null;
        }
        
        if (outputCallback != null)
        {
            process.OutputDataReceived += (o, output) => outputCallback(o, output); 
            // The handler is attached before reading begins so no line is lost; lines arrive on
            // another thread, and a null Data marks end of stream.
            process.BeginOutputReadLine();
        }
                
        if (errorCallback != null)
        {
            process.ErrorDataReceived += (o, output) => errorCallback(o, output); 
            process.BeginErrorReadLine();
        }
                
        // Blocks until the child exits, so the returned process has an ExitCode ready to read.
        process.WaitForExit();

        return process;
    }

    private void AddUserEnvironmentVariables(ProcessStartInfo startInfo, IDictionary<string, string>? environmentVariables)
    {
        // The child keeps the inherited environment, PATH included; a given variable overrides
        // an inherited one of the same name.
        foreach (var (key, value) in environmentVariables ?? Enumerable.Empty<KeyValuePair<string, string>>())
        {
            startInfo.EnvironmentVariables[key] = value;
        }
    }
}
