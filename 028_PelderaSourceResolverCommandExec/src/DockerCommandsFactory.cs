/*
 * Builds a shell command that runs a given command through bash inside a Docker container found by
 * name; the first two arguments are ignored.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.CommandExecution.Abstractions;

namespace Peldera.SourceResolver.CommandExecution.Docker;

[ExcludeFromCodeCoverage]
public sealed class DockerCommandsFactory : IContainerCommandsFactory
{
    public string CreateExecuteCommand(string _, string __, string containerName, string commandToExecute)
    {
        // The nested docker ps -q turns the name filter into container IDs, which docker exec then
        // targets.
        return $"docker exec $(docker ps -q -f name={containerName.WrapWithSingleQuotes()}) bash -c {commandToExecute.WrapWithSingleQuotes()}";
    }
}
