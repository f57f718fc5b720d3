/*
 * Pairs a metric being built with a Send that emits it.
 */
namespace Peldera.Logging.Metrics;

public interface IMetricBuilder
{
    void Send();
    IMetric Metric { get; }
}
