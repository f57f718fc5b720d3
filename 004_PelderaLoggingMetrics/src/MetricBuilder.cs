/*
 * Keeps a metric together with its logger, and Send writes it through the WriteMetric logger
 * extension.
 */
using Microsoft.Extensions.Logging;

namespace Peldera.Logging.Metrics;

public class MetricBuilder : IMetricBuilder
{
    private readonly ILogger _logger;

    public MetricBuilder(IMetric metric, ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        Metric  = metric;
    }
    
    public IMetric Metric { get; }

    public void Send()
    {
        _logger.WriteMetric(Metric);
    }
}
