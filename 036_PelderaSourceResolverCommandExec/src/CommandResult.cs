/*
 * Outcome of one command, with Output and Error empty rather than null unless set;
 * CommandExecutionTimeout has no members.
 */
namespace Peldera.SourceResolver.CommandExecution;

public sealed class CommandResult
{
    public bool Success { get; set; }
    public int ExitCode { get; set; }
    public string Output { get; set; } = string.Empty;
    public string Error { get; set; } = string.Empty;
}

public sealed class CommandExecutionTimeout
{
}
