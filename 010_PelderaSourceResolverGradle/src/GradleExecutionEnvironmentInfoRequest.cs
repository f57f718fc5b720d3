/*
 * Defines the request for Gradle's execution environment details, which carries only the
 * environment to query. Its handler adds no logic of its own: it passes the Gradle command
 * executor, the logger and the collector to the shared base handler.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Gradle.CommandExecutor;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Gradle;

public sealed class GradleExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment)
    : IExecutionEnvironmentInfoRequest
{
    /// <summary>
    /// Set once from the constructor and never changed.
    /// </summary>
    public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
}

/// <summary>
/// Binds the base handler to the Gradle command executor, which answers gradle's version.
/// </summary>
internal sealed class GradleExecutionEnvironmentInfoRequestHandler(
    IGradleCommandExecutor commandExecutor,
    IExtendedLogger logger,
    IExecutionEnvironmentCollector executionEnvironmentCollector)
    : BaseExecutionEnvironmentInfoRequestHandler<GradleExecutionEnvironmentInfoRequest>(commandExecutor, logger,
        executionEnvironmentCollector);
