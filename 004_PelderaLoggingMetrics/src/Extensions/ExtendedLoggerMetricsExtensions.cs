namespace Peldera.Logging.Metrics.Extensions;

using System.Diagnostics;
using System.Diagnostics.Contracts;
using Abstractions.Interfaces;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using PureAttribute = System.Diagnostics.Contracts.PureAttribute;

/// <summary>
/// Provides extension methods for handling application metrics using a standard <see
/// cref="ILogger"/>.
/// </summary>
/// <remarks>These extensions enable consistent metric logging and building for applications that use the standard
/// .NET logging infrastructure. Metrics use structured logging format for compatibility with APM/metrics systems.</remarks>
[PublicAPI]
public static class ExtendedLoggerMetricsExtensions
{
    /// <inheritdoc cref="ILogger.BuildMetric" />
    [Pure]
    [Obsolete("This method is the same as BuildMetric. Logger automatically adds trace_id to logs and metrics.")]
    public static IMetricBuilder BuildEnrichedMetric(
        this IExtendedLogger logger,
        string               name,
        Activity?            activity = null)
        => logger.BuildMetric(name);

    /// <inheritdoc cref="ILogger.BuildMetric" />
    [Pure]
    public static IMetricBuilder BuildMetric(this ILogger logger, string name)
    {
        // A null, empty or whitespace name throws here through the ExtendedMetric constructor, and
        // a null logger throws through the MetricBuilder constructor, so a bad argument fails at
        // build time, not at Send.
        return new MetricBuilder(new ExtendedMetric(name), logger);
    }

    /// <inheritdoc cref="ILogger.WriteMetric" />
    public static void WriteMetric(this ILogger logger, IMetric metric)
    {
        // The builder is used only to send once. A null logger throws in the constructor, and a
        // null metric throws when it is written.
        new MetricBuilder(metric, logger).Send();
    }
}
