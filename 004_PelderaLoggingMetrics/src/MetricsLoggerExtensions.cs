namespace Peldera.Logging.Metrics;

using Microsoft.Extensions.Logging;
using JetBrains.Annotations;

[PublicAPI]
public static class MetricsLoggerExtensions
{
    /// <summary>
    /// Writes a metric to the logger using structured logging.
    /// The metric will be formatted like: [METRIC] name = value (type) [dimensions]
    /// </summary>
    public static void WriteMetric(this ILogger logger, IMetric metric)
    {
        // Both arguments are checked first, so a null fails before anything is logged.
        ArgumentNullException.ThrowIfNull(logger);
        ArgumentNullException.ThrowIfNull(metric);

        // Structured logging: will be captured by structured handlers as custom properties
        logger.LogInformation(
            "[METRIC] {Name} = {Value} ({Type}) [{Dimensions}]",
            metric.Name,
            metric.Value,
            metric.Type.ToString().ToLowerInvariant(),
            metric.Dimensions);
    }
}
