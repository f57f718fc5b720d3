/*
 * A decorator: the wrapped executor runs first, then its request and result are written as one
 * text object, and the result is returned unchanged. If the command throws, nothing is uploaded.
 */
using DormeVia.Storage.Abstractions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.CommandExecution.Decorators;

/// <summary>
/// Runs the command, then keeps what it printed in storage beside the scan's results, under
/// "&lt;scanId&gt;/commands/", one object per command.
/// </summary>
public sealed class WriteToS3 : ICommandExecutor
{
    private readonly ICommandExecutor _commandExecutor;
    private readonly IStorageClient _storageClient;
    private readonly IScanArgumentsProvider _scanArgumentsProvider;

    public WriteToS3(ICommandExecutor commandExecutor, IStorageClient storageClient, IScanArgumentsProvider scanArgumentsProvider)
    {
        _commandExecutor = commandExecutor;
        _storageClient = storageClient;
        _scanArgumentsProvider = scanArgumentsProvider;
    }

    public async Task<CommandResult> ExecuteCommand(CommandRequest request, CommandExecutionTimeout? timeout = null)
    {
        var result = await _commandExecutor.ExecuteCommand(request, timeout);
        // UTC milliseconds plus an N-form GUID keep keys apart when two commands end in the same
        // millisecond, e.g. "<scanId>/commands/<17 digits>-<32 hex>.log".
        var key = $"{_scanArgumentsProvider.GetScanArguments().ScanId}/commands/{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.log";
        // Awaited before returning, so a failed upload surfaces as a failure even when the command
        // succeeded. The text holds the working directory, "$" and the command, then the exit
        // code, output and error on separate lines.
        await _storageClient.UploadStringAsync(
            $"{request.WorkingDirectory}$ {request.Command}\nexit code {result.ExitCode}\n{result.Output}\n{result.Error}", key);
        return result;
    }
}
