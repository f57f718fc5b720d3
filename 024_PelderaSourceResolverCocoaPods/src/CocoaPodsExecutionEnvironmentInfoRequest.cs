/*
 * Defines the MediatR request that asks for information about one execution environment, together
 * with its CocoaPods handler. The handler adds no logic of its own: it passes the CocoaPods
 * command executor, logger and environment collector to
 * BaseExecutionEnvironmentInfoRequestHandler, which handles requests of this type.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CocoaPods.CommandExecutor;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using MediatR;

namespace Peldera.SourceResolver.CocoaPods;

[ExcludeFromCodeCoverage]
public sealed class CocoaPodsExecutionEnvironmentInfoRequest : IExecutionEnvironmentInfoRequest
{
    /// <summary>
    /// The environment chosen by the caller, and the only state the request holds.
    /// </summary>
    public ExecutionEnvironment ExecutionEnvironment { get; }

    public CocoaPodsExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment)
    {
        ExecutionEnvironment = executionEnvironment;
    }
}

[ExcludeFromCodeCoverage]
internal sealed class CocoaPodsExecutionEnvironmentInfoRequestHandler : BaseExecutionEnvironmentInfoRequestHandler<CocoaPodsExecutionEnvironmentInfoRequest>
{
    public CocoaPodsExecutionEnvironmentInfoRequestHandler(IExtendedLogger logger,
           ICocoaPodsCommandExecutor commandExecutor,
           IExecutionEnvironmentCollector executionEnvironmentCollector)
        : base(commandExecutor,
            logger, 
            executionEnvironmentCollector)
    {
    }
}
