/*
 * A MediatR handler base: each concrete request type gets a subclass that supplies the executor,
 * logger and collector. Handle asks the executor for the requested environment's package manager
 * versions, logs them at debug level, then passes the same version map to the collector under the
 * environment's string form. Nothing is returned, and with no try or catch here any exception from
 * the executor or collector leaves Handle for the MediatR caller.
 */
using MediatR;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;

namespace Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

/// <summary>
/// Asks the package manager's command executor for its versions in the requested environment and
/// records them.
/// </summary>
public abstract class BaseExecutionEnvironmentInfoRequestHandler<T> : IRequestHandler<T>
    where T : IExecutionEnvironmentInfoRequest
{
    private readonly IExecutionEnvironmentInfoCommandExecutor _commandExecutor;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionEnvironmentCollector _executionEnvironmentCollector;

    protected BaseExecutionEnvironmentInfoRequestHandler(IExecutionEnvironmentInfoCommandExecutor commandExecutor,
        IExtendedLogger logger, IExecutionEnvironmentCollector executionEnvironmentCollector)
    {
        _commandExecutor = commandExecutor;
        _logger = logger;
        _executionEnvironmentCollector = executionEnvironmentCollector;
    }

    public async Task Handle(T request, CancellationToken cancellationToken)
    {
        // The explicit string conversion gives the one key used both in the log line and by the
        // collector.
        var executionEnvironment = (string)request.ExecutionEnvironment;
        var info = await _commandExecutor.GetExecutionEnvironmentInfo(request.ExecutionEnvironment);
        _logger.Debug($"Package manager versions in {executionEnvironment}", info.PackageManagersVersions);
        _executionEnvironmentCollector.CollectExecutionEnvironmentInfo(executionEnvironment, info.PackageManagersVersions);
    }
}
