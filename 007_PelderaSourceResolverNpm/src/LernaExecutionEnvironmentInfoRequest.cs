/*
 * Defines the request for Lerna's environment information and a handler that adds nothing of its
 * own to the base handler. The handler passes the npm command executor to the base. That
 * executor's GetExecutionEnvironmentInfo runs the environment's tool name, lowercased, with
 * --version, so a Lerna environment reports lerna's version while running in npm's container.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Npm.Services;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using MediatR;

namespace Peldera.SourceResolver.Npm;

/// <summary>
/// Asks for information about the Lerna toolchain, which runs in npm's container.
/// </summary>
[ExcludeFromCodeCoverage]
public sealed class LernaExecutionEnvironmentInfoRequest : IRequest, IExecutionEnvironmentInfoRequest
{
    /// <summary>
    /// The environment whose tool version is asked for; it is set once in the constructor and never
    /// changes.
    /// </summary>
    public ExecutionEnvironment ExecutionEnvironment { get; }

    public LernaExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment)
    {
        ExecutionEnvironment = executionEnvironment;
    }
}

[ExcludeFromCodeCoverage]
internal sealed class LernaExecutionEnvironmentInfoRequestHandler : BaseExecutionEnvironmentInfoRequestHandler<LernaExecutionEnvironmentInfoRequest>
{
    public LernaExecutionEnvironmentInfoRequestHandler(
        IExtendedLogger logger,
        INpmCommandExecutor commandExecutor,
        IExecutionEnvironmentCollector executionEnvironmentCollector)
        : base(commandExecutor, logger, executionEnvironmentCollector)
    {
    }
}
