using Microsoft.Extensions.Logging.Console;

namespace Peldera.Logging.Formatters;

public class DormeViaFormatterOptions : ConsoleFormatterOptions
{
    /// <summary>
    /// When false, the "[METRIC]" lines written by MetricsLoggerExtensions.WriteMetric are dropped.
    /// </summary>
    public bool WriteMetrics { get; set; } = true;
}
