using System.Diagnostics;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics;
using Peldera.Logging.Metrics.Extensions;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public interface IExecutionTimeCollector
{
    Task<T> CollectExecutionTimeAsync<T>(Func<Task<T>> action, string name);

    Task<T> CollectExecutionTimeForManifestFileAsync<T>(Func<Task<T>> action, string name, string manifestFile, string moduleType);

    Task<T> CollectExecutionTimeForManifestFileByFlowAsync<T>(Func<Task<T>> action, string flow, string manifestFile, string packageManager);

    Task<T> CollectExecutionTimeForPackageManagerAsync<T>(Func<Task<T>> action, string name, IDictionary<string, string> dimensions);
}

/// <summary>
/// Runs the action and writes its duration, in milliseconds, as a metric through the logger,
/// also when the action throws.
/// </summary>
public sealed class ExecutionTimeCollector : IExecutionTimeCollector
{
    private readonly IExtendedLogger _logger;

    public ExecutionTimeCollector(IExtendedLogger logger)
    {
        _logger = logger;
    }

    public Task<T> CollectExecutionTimeAsync<T>(Func<Task<T>> action, string name) =>
        Collect(action, name, new Dictionary<string, string>());

    public Task<T> CollectExecutionTimeForManifestFileAsync<T>(Func<Task<T>> action, string name, string manifestFile, string moduleType) =>
        Collect(action, name, new Dictionary<string, string> { { "ManifestFile", manifestFile }, { "ModuleType", moduleType } });

    public Task<T> CollectExecutionTimeForManifestFileByFlowAsync<T>(Func<Task<T>> action, string flow, string manifestFile, string packageManager) =>
        Collect(action, flow, new Dictionary<string, string> { { "ManifestFile", manifestFile }, { "PackageManager", packageManager } });

    public Task<T> CollectExecutionTimeForPackageManagerAsync<T>(Func<Task<T>> action, string name, IDictionary<string, string> dimensions) =>
        Collect(action, name, dimensions);

    private async Task<T> Collect<T>(Func<Task<T>> action, string name, IDictionary<string, string> dimensions)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            return await action();
        }
        finally
        {
            var metric = _logger.BuildMetric(name).WithMillisecondsValue(stopwatch.Elapsed);
            foreach (var (key, value) in dimensions)
            {
                metric.WithDimension(key, value);
            }

            metric.Send();
        }
    }
}
