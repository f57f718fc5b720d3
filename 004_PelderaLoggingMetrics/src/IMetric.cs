namespace Peldera.Logging.Metrics;

using System.Collections.Generic;

/// <summary>
/// Represents a metric with a name, value, type, and associated dimensions for analysis
/// or monitoring purposes.
/// </summary>
/// <remarks>Metrics are commonly used to track quantitative measurements such as counts, percentages, or
/// sizes. Dimensions allow for additional context to be attached to a metric, enabling more granular analysis or
/// filtering. Implementations may choose how—and whether—to validate metric values or dimensions, so
/// consumers should review the specific implementation for constraints.</remarks>
public interface IMetric
{
    string                     Name       { get; set; }
    MetricType                 Type       { get; set; }
    double                     Value      { get; set; }
    Dictionary<string, string> Dimensions { get; set; }
}
