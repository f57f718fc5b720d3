/*
 * Contract for building the command text that runs a command inside a named container.
 */
namespace Peldera.SourceResolver.CommandExecution.Abstractions;

public interface IContainerCommandsFactory
{
    string CreateExecuteCommand(string containerNamespace, string mainContainerName, string containerName, string commandToExecute);
}
