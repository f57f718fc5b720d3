/*
 * Handles NpmExecutionEnvironmentInfoRequest entirely through the shared base handler, giving it
 * the npm command executor, the logger and the execution environment collector; it adds no
 * behaviour of its own.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Npm.Services;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;


namespace Peldera.SourceResolver.Npm;

[ExcludeFromCodeCoverage]
internal sealed class NpmExecutionEnvironmentInfoRequestHandler : BaseExecutionEnvironmentInfoRequestHandler<NpmExecutionEnvironmentInfoRequest>
{
    public NpmExecutionEnvironmentInfoRequestHandler(
        IExtendedLogger logger,
        INpmCommandExecutor commandExecutor,
        IExecutionEnvironmentCollector executionEnvironmentCollector)
        : base(commandExecutor, logger, executionEnvironmentCollector)
    {
    }
}
