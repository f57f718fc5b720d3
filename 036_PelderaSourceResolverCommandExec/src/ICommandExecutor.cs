/*
 * Runs a CommandRequest asynchronously, with an optional timeout, giving a CommandResult.
 */
namespace Peldera.SourceResolver.CommandExecution;

public interface ICommandExecutor
{
    Task<CommandResult> ExecuteCommand(CommandRequest request, CommandExecutionTimeout? timeout = null);
}
