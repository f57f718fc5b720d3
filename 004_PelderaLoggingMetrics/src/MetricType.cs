/*
 * Metric value kinds, logged in lower case; ExtendedMetric starts at Empty.
 */
namespace Peldera.Logging.Metrics;

public enum MetricType
{
    Empty,
    Count,
    Percentage,
    Bytes,
    Milliseconds
}
