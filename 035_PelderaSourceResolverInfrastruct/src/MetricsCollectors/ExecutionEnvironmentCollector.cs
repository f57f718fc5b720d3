/*
 * Turns a map of package manager to version into count metrics named ExecutionEnvironmentInfo.
 * Each metric is tagged with the environment, the manager and its version, and the logger sends
 * it.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics;
using Peldera.Logging.Metrics.Extensions;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public interface IExecutionEnvironmentCollector
{
    void CollectExecutionEnvironmentInfo(string executionEnvironment, IReadOnlyDictionary<string, string> packageManagersVersions);
}

/// <summary>
/// Writes one metric per package manager found in an execution environment, with its version.
/// </summary>
public sealed class ExecutionEnvironmentCollector : IExecutionEnvironmentCollector
{
    private readonly IExtendedLogger _logger;

    public ExecutionEnvironmentCollector(IExtendedLogger logger)
    {
        _logger = logger;
    }

    public void CollectExecutionEnvironmentInfo(string executionEnvironment, IReadOnlyDictionary<string, string> packageManagersVersions)
    {
        // An empty map sends nothing. For {npm: "9.1", pip: "23.0"}, two metrics are sent, in the
        // dictionary's enumeration order.
        foreach (var (packageManager, version) in packageManagersVersions)
        {
            _logger.BuildMetric("ExecutionEnvironmentInfo").WithCountValue()
                .WithDimension("ExecutionEnvironment", executionEnvironment)
                .WithDimension("PackageManager", packageManager)
                .WithDimension("Version", version)
                .Send();
        }
    }
}
