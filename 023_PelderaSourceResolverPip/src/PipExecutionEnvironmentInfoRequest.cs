/*
 * Holds a request naming the execution environment to describe, and its handler. The handler adds
 * no logic of its own: it passes the pip command executor, logger and environment collector to the
 * shared base class, which does the work.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.Pip.CommandExecution;

namespace Peldera.SourceResolver.Pip;

public sealed class PipExecutionEnvironmentInfoRequest : IExecutionEnvironmentInfoRequest
{
    public ExecutionEnvironment ExecutionEnvironment { get; }

    public PipExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment)
    {
        ExecutionEnvironment = executionEnvironment;
    }
}

/// <summary>
/// Answers with the pip and Python versions of the environment.
/// </summary>
internal sealed class PipExecutionEnvironmentInfoRequestHandler : BaseExecutionEnvironmentInfoRequestHandler<PipExecutionEnvironmentInfoRequest>
{
    /// <summary>
    /// The base takes the executor first and the logger second, the reverse of this constructor's
    /// order.
    /// </summary>
    public PipExecutionEnvironmentInfoRequestHandler(IExtendedLogger logger, IPipCommandExecutor commandExecutor,
        IExecutionEnvironmentCollector executionEnvironmentCollector)
        : base(commandExecutor, logger, executionEnvironmentCollector)
    {
    }
}
