/*
 * Contract for running a command line through the platform shell, or an executable directly, and
 * getting back its output, error text and exit code as a ProcessOutput. Every call returns a
 * result rather than a task. Further members run a command and judge it by its exit code, or read
 * its output back from a file.
 */
using System.Collections.Generic;

namespace Peldera.CommandLineExecution.Abstractions;

public interface ICommandLineService
{
    ProcessOutput ExecuteCommand(
        string workingDirectory, 
        string command, 
        bool retrieveOutput = false, 
        IDictionary<string, string>? environmentVariables = null,
        double heartbeat = 10);
    
    ProcessOutput ExecuteCommand(
        string workingDirectory, 
        string command, 
        ProcessCapture processCapture, 
        IDictionary<string, string>? environmentVariables = null,
        double heartbeat = 10);

    ProcessOutput ExecuteProcess(
        string workingDirectory,
        string processName,
        string args,
        ProcessCapture processCapture = default,
        IDictionary<string, string>? environmentVariables = null,
        double heartbeat = 10);
    
    ProcessOutput ExecuteCommandAndReadOutputFile(string workingDirectory, string args);
    
    bool IsCommandSuccessfullyExecuted(string workingDirectory, string args);
    
    bool IsCommandSuccessfullyExecuted(string args);
}
