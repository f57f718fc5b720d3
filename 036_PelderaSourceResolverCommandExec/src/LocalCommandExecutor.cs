using System.Text.RegularExpressions;
using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver.CommandExecution;

/// <summary>Runs a request on this machine through the command-line service.</summary>
public sealed class LocalCommandExecutor : ICommandExecutor
{
    private readonly ICommandLineService _commandLineService;

    public LocalCommandExecutor(ICommandLineService commandLineService)
    {
        _commandLineService = commandLineService;
    }

    public Task<CommandResult> ExecuteCommand(CommandRequest request, CommandExecutionTimeout? timeout = null)
    {
        // The service wraps the command in double quotes unescaped, so escape quotes (and the backslashes before them).
        var command = Regex.Replace(Regex.Replace(request.Command, @"(\\*)""", "$1$1\\\""), @"(\\+)$", "$1$1");
        return Task.Run(() =>
        {
            var output = _commandLineService.ExecuteCommand(request.WorkingDirectory, command, true, request.EnvironmentVariables);
            return new CommandResult
            {
                Success = output.ExitCode == 0,
                ExitCode = output.ExitCode,
                Output = output.Output ?? string.Empty,
                Error = output.Error ?? string.Empty
            };
        });
    }
}
