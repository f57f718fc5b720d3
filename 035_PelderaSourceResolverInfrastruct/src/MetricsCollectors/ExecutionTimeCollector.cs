/*
 * Times an asynchronous action with a Stopwatch and reports the elapsed time as a named metric.
 * The public methods differ only in the extra dimensions they attach: none, manifest file and
 * module type, manifest file and package manager, or dimensions the caller supplies. All of them
 * funnel into Collect. Project and tenant come from the scan-arguments holder when the action
 * ends, so they reflect whichever scan is set at that moment.
 */
using System.Diagnostics;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics;
using Peldera.Logging.Metrics.Extensions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public interface IExecutionTimeCollector
{
    Task<T> CollectExecutionTimeAsync<T>(Func<Task<T>> action, string name);

    Task<T> CollectExecutionTimeForManifestFileAsync<T>(Func<Task<T>> action, string name, string manifestFile, string moduleType);

    /// <summary>
    /// Here the flow becomes the metric name.
    /// </summary>
    Task<T> CollectExecutionTimeForManifestFileByFlowAsync<T>(Func<Task<T>> action, string flow, string manifestFile, string packageManager);

    Task<T> CollectExecutionTimeForPackageManagerAsync<T>(Func<Task<T>> action, string name, IDictionary<string, string> dimensions);
}

/// <summary>
/// Runs the action and writes its duration, in milliseconds, as a metric through the logger,
/// also when the action throws; the metric carries the scan's project and tenant.
/// </summary>
public sealed class ExecutionTimeCollector : IExecutionTimeCollector
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArgumentsProvider _scanArgumentsProvider;

    public ExecutionTimeCollector(IExtendedLogger logger, IScanArgumentsProvider scanArgumentsProvider)
    {
        _logger = logger;
        _scanArgumentsProvider = scanArgumentsProvider;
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
        // Started before action() is invoked, so the time covers the whole await, including a
        // synchronous throw from action() itself.
        var stopwatch = Stopwatch.StartNew();
        try
        {
            // The action's exception propagates unchanged; the finally block still sends the
            // metric.
            return await action();
        }
        finally
        {
            // When no scan arguments are set yet, the null-conditional passes null for both
            // ProjectId and TenantId.
            var scanArguments = _scanArgumentsProvider.GetScanArguments();
            var metric = _logger.BuildMetric(name).WithMillisecondsValue(stopwatch.Elapsed)
                .WithDimension("ProjectId", scanArguments?.ProjectId.ToString())
                .WithDimension("TenantId", scanArguments?.TenantId);
            // Caller dimensions are added after the scan's two; an empty dictionary adds none.
            foreach (var (key, value) in dimensions)
            {
                metric.WithDimension(key, value);
            }

            metric.Send();
        }
    }
}
