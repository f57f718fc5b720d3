/*
 * Picks the interpreter for a pip run by probing each requested version in priority order with
 * "<interpreter> --version" in that version's execution environment. It returns an executor bound
 * to the first version whose probe succeeds. Failed probes are logged and skipped, and when every
 * probe fails or the list is empty the result is null. For example, with [Python3, Python2] and
 * only python2 present, the python3 failure is logged and a python2 executor is returned.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Pip.CommandExecution;

internal sealed class PipCommandExecutorFactory : IPipCommandExecutorFactory
{
    private readonly ICommandExecutor _commandExecutor;
    private readonly IExtendedLogger _logger;
    private readonly IScanArgumentsProvider _scanArgumentsProvider;

    public PipCommandExecutorFactory(ICommandExecutor commandExecutor, IExtendedLogger logger,
        IScanArgumentsProvider scanArgumentsProvider)
    {
        _commandExecutor = commandExecutor;
        _logger = logger;
        _scanArgumentsProvider = scanArgumentsProvider;
    }

    public async Task<IPipCommandExecutor?> Create(string baseDirectory, IEnumerable<string> relativeFilePaths,
        IEnumerable<PythonVersion> versionsByPriority)
    {
        foreach (var pythonVersion in versionsByPriority)
        {
            // The indexer throws for a version that has no entry in Constants.Pythons.
            var (python, executionEnvironment) = Constants.Pythons[pythonVersion];
            var command = $"{python} --version";
            if ((await _commandExecutor.ExecuteCommand(new CommandRequest(baseDirectory, command, executionEnvironment))).Success)
            {
                return new PipCommandExecutor(_commandExecutor, _logger, _scanArgumentsProvider, pythonVersion);
            }

            _logger.PackageManagerExecutingCommandFailed("Pip", command);
        }

        return null;
    }
}
