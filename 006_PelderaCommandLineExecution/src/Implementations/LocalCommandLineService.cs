/*
 * Runs shell commands and executables on the local machine and collects what they print.
 * ExecuteCommand wraps a command for the ComSpec shell on Windows or bash elsewhere, passes it
 * through the interceptor, then calls ExecuteProcess. ExecuteProcess gives the process manager two
 * callbacks that append each output and error line to strings and log a still-running notice at
 * the heartbeat interval. The output-file and success-check members are built on ExecuteCommand,
 * and every run blocks until the process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using OperatingSystem = Peldera.CommandLineExecution.Utilities.OperatingSystem;

namespace Peldera.CommandLineExecution.Implementations;

public class LocalCommandLineService : ICommandLineService
{
    /// <summary>
    /// Expanded once, when the class is first used; the variable holds the path of the Windows
    /// command interpreter.
    /// </summary>
    private static readonly string WindowsFileName = Environment.ExpandEnvironmentVariables("%ComSpec%");
    private const string LinuxFileName = "/bin/bash";
    
    private readonly IProcessManager _processManager;
    private readonly ICommandExecutionInterceptor _commandExecutionInterceptor;
    private readonly IFileSystemUtility _fileSystemUtility;
    private readonly IExtendedLogger _logger;

    public LocalCommandLineService(
        IExtendedLogger logger,
        IProcessManager? processManager = null, 
        ICommandExecutionInterceptor? commandExecutionInterceptor = null,
        IFileSystemUtility? fileSystemUtility = null)
    {
        // Only the logger is required; the other dependencies fall back to a new ProcessManager
        // and the shared default instances.
        _processManager = processManager ?? new ProcessManager();
        _logger = logger; 
        _commandExecutionInterceptor = commandExecutionInterceptor ?? DefaultCommandExecutionInterceptor.Instance;
        _fileSystemUtility = fileSystemUtility ?? DefaultFileSystemUtility.Instance;
    }
    
    public ProcessOutput ExecuteCommand(
        string workingDirectory, 
        string command, 
        bool retrieveOutput = true,
        IDictionary<string, string>? environmentVariables = null, 
        double heartbeat = 10)
    {
        var processCapture = retrieveOutput 
            ? ProcessCapture.Both() 
            : ProcessCapture.None();
        
        return ExecuteCommand(
            workingDirectory,
            command,
            processCapture,
            environmentVariables,
            heartbeat);
    }

    public ProcessOutput ExecuteCommand(
        string workingDirectory, 
        string command, 
        ProcessCapture processCapture, 
        IDictionary<string, string>? environmentVariables = null, 
        double heartbeat = 10)
    {
        var adaptedFileName = OperatingSystem.IsWindows() ? WindowsFileName : LinuxFileName;
        // The command becomes one quoted shell argument: for example, ls -la on Linux runs
        // /bin/bash with args -c "ls -la".
        var adaptedCommand = OperatingSystem.IsWindows() ? $"/c \"{command}\"" : $"-c \"{command}\"";

        // The interceptor sees the shell and the wrapped command, not the raw command, and may
        // replace the executable, arguments and environment.
        var (fileName, args, environmentVariablesList) = _commandExecutionInterceptor.AdaptExecutionParams(adaptedFileName, adaptedCommand, environmentVariables);
        
        return ExecuteProcess(
            workingDirectory,
            fileName,
            args,
            processCapture,
            environmentVariablesList,
            heartbeat);
    }

    public ProcessOutput ExecuteProcess(
        string workingDirectory, 
        string processName, 
        string args, 
        ProcessCapture processCapture = default, 
        IDictionary<string, string>? environmentVariables = null, 
        double heartbeat = 10)
    {
        AssertNotNull(nameof(workingDirectory), workingDirectory);
        AssertNotNull(nameof(args), args);
        AssertNotNull(nameof(processName), processName);

        _logger.Debug($"Executing process: '{processName} {args}'; {GetAdditionalLogInfo(workingDirectory, processName, args, processCapture)}");
        
        var stdOut = string.Empty;
        // The stopwatch measures the time since launch or since the last still-running message;
        // heartbeat is in minutes.
        var sw = new Stopwatch();
        sw.Start();
        var stdErr = string.Empty;
        
        using var process=_processManager.ExecuteProcess(
            workingDirectory, 
            processName, 
            args, 
            environmentVariables,
            (_, output) =>
            {
                CheckForLockedProcess(processName, args, sw, heartbeat);
                // Each line gets a newline appended; at end of stream Data is null, so the last
                // append is a bare newline that is trimmed later.
                stdOut += output.Data + Environment.NewLine;
            },
            (_, error) =>
            {
                CheckForLockedProcess(processName, args, sw, heartbeat);
                stdErr += error.Data + Environment.NewLine;
            });
        
        sw.Stop();

        if (process == null)
        {
            _logger.Error($"Process '{processName}' with args : '{args}' could not start; {GetAdditionalLogInfo(workingDirectory, processName, args, processCapture, -1)}");
            // A failed launch yields exit code -1 with null output and error instead of an
            // exception.
            return new ProcessOutput(null, null, -1);
        }
        
        _logger.Debug($"Process '{processName}' with args : '{args}' done; stdout: {stdOut}, stderr: {stdErr}; " +
                      $"{GetAdditionalLogInfo(workingDirectory, processName, args, processCapture, process.ExitCode)}");
        // Trailing CR and LF are removed: lines a and b, then the end marker, build a, newline, b,
        // newline, newline, which trims to a, newline, b.
        return new ProcessOutput(stdOut.TrimEnd('\r', '\n'), stdErr.TrimEnd('\r', '\n'), process.ExitCode);
    }
    
    /// <summary>
    /// Runs only when a line arrives, so a silent process gets no message. With heartbeat 10, lines
    /// at minute 4 and minute 12 log once, at minute 12, and the clock restarts.
    /// </summary>
    private void CheckForLockedProcess(string processName, string args, Stopwatch sw, double heartbeat)
    {
        if (sw.Elapsed.TotalMinutes < heartbeat)
        {
            return;
        }
                    
        var message = $"Process '{processName}' with args : '{args}' still running";
        _logger.Info(message);
                    
        sw.Restart();
    }

    public ProcessOutput ExecuteCommandAndReadOutputFile(string workingDirectory, string args)
    {
        // The temp file is deleted in the finally block whether the command succeeds, fails or
        // throws.
        var tmp = _fileSystemUtility.GetTempFilePath();
        try
        {
            // Output is appended to the temp file by the shell, so stdout is read back from the
            // file instead of the pipe, whatever the exit code. The path is quoted, as it may hold
            // spaces.
            var quotedTmp = OperatingSystem.IsWindows() ? $"\"{tmp}\"" : $"'{tmp}'";
            // With args git status and temp file /tmp/x.tmp on Linux, the shell runs git status >>
            // '/tmp/x.tmp'; the error text still comes from the pipe.
            var processOutput = ExecuteCommand(workingDirectory, args + " >> " + quotedTmp);
            return new ProcessOutput(File.ReadAllText(tmp), processOutput.Error, processOutput.ExitCode);
        }
        finally
        {
            File.Delete(tmp);
        }
    }
    
    /// <summary>
    /// Success means exit code 0; the output written to the temp file is read and then ignored.
    /// </summary>
    public bool IsCommandSuccessfullyExecuted(string workingDirectory, string args) => ExecuteCommandAndReadOutputFile(workingDirectory, args).ExitCode == 0;

    /// <summary>
    /// Runs in the system temp directory when no working directory is given.
    /// </summary>
    public bool IsCommandSuccessfullyExecuted(string args) => IsCommandSuccessfullyExecuted(Path.GetTempPath(), args);

    /// <summary>
    /// Builds the log suffix; the exit code part appears only when one is passed, such as -1 after
    /// a failed start.
    /// </summary>
    private static string GetAdditionalLogInfo(
        string workingDirectory,
        string processName,
        string args,
        ProcessCapture processCapture,
        int? processExitCode = null) =>
        $"{nameof(workingDirectory)}: {workingDirectory}, {nameof(processName)}: {processName}, {nameof(args)}: {args}, {nameof(processCapture)}: {processCapture}" +
        (processExitCode.HasValue ? $", processExitCode: {processExitCode.ToString()}" : string.Empty);

    /// <summary>
    /// Throws ArgumentNullException with the parameter name; the class constraint keeps the null
    /// comparison meaningful.
    /// </summary>
    private static void AssertNotNull<T>(string argumentName, T value) where T : class
    {
        if (value == null)
        {
            throw new ArgumentNullException(argumentName);
        }
    }
}
