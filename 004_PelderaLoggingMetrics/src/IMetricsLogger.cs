namespace Peldera.Logging.Metrics;

/// <summary>
/// Defines a contract for logging metric data.
/// </summary>
[Obsolete(
    "Use ILogger.WriteMetric() extension method from MetricsLoggerExtensions instead. This interface will be removed in a future version.")]
public interface IMetricsLogger
{
    /// <summary>
    /// Kept only for existing implementers; new code should go through the ILogger extension.
    /// </summary>
    void WriteMetric(IMetric metric);
}
