/*
 * Describes one command for an ICommandExecutor: working directory, command text, extra
 * environment variables and the ExecutionEnvironment chosen for it; only Root can change after
 * construction.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution;

/// <summary>A shell command to run in a working directory ("" is the current one) for an execution environment.</summary>
public sealed class CommandRequest
{
    /// <summary>
    /// Passes a new empty dictionary, so EnvironmentVariables is never null through this
    /// constructor.
    /// </summary>
    public CommandRequest(string workingDirectory, string command, ExecutionEnvironment executionEnvironment)
        : this(workingDirectory, command, new Dictionary<string, string>(), executionEnvironment)
    {
    }

    public CommandRequest(string workingDirectory, string command, IDictionary<string, string> environmentVariables, ExecutionEnvironment executionEnvironment)
    {
        WorkingDirectory = workingDirectory;
        Command = command;
        // Keeps the caller's dictionary instance itself, so later changes to it show in the
        // request.
        EnvironmentVariables = environmentVariables;
        ExecutionEnvironment = executionEnvironment;
    }

    public string WorkingDirectory { get; }
    public string Command { get; }
    public IDictionary<string, string> EnvironmentVariables { get; }
    public ExecutionEnvironment ExecutionEnvironment { get; }
    public bool Root { get; set; }
}
