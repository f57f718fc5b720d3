/*
 * Sends count metrics in three forms. The first is bare. The second is tagged with manifest file
 * and module type. The third has no explicit count and is tagged with a result status, a message,
 * a manifest file and a module type. Each call builds and sends its metric at once.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics;
using Peldera.Logging.Metrics.Extensions;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public interface IResultsDataCollector
{
    void CollectSimpleCounter(string name, int value);

    void CollectCounterForManifestFile(string name, string manifestFile, int value, string moduleType);

    void CollectResultStatusForManifestFile(string name, string manifestFile, string status, string message, string moduleType);
}

/// <summary>
/// Writes the counts of a scan's results as metrics through the logger.
/// </summary>
public sealed class ResultsDataCollector : IResultsDataCollector
{
    private readonly IExtendedLogger _logger;

    public ResultsDataCollector(IExtendedLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// value becomes the metric's count, and no dimensions are attached.
    /// </summary>
    public void CollectSimpleCounter(string name, int value) =>
        _logger.BuildMetric(name).WithCountValue(value).Send();

    public void CollectCounterForManifestFile(string name, string manifestFile, int value, string moduleType) =>
        _logger.BuildMetric(name).WithCountValue(value)
            .WithDimension("ManifestFile", manifestFile)
            .WithDimension("ModuleType", moduleType)
            .Send();

    /// <summary>
    /// The count is left to WithCountValue's default. Status and message travel as dimensions, not
    /// as the value, so each distinct message text is its own dimension value.
    /// </summary>
    public void CollectResultStatusForManifestFile(string name, string manifestFile, string status, string message, string moduleType) =>
        _logger.BuildMetric(name).WithCountValue()
            .WithDimension("ManifestFile", manifestFile)
            .WithDimension("Status", status)
            .WithDimension("Message", message)
            .WithDimension("ModuleType", moduleType)
            .Send();
}
