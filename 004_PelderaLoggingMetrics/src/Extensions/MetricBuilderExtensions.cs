/*
 * Fluent helpers that change the metric held by an IMetricBuilder and return the same builder, so
 * calls can chain before Send. Dimension keys are normalised to lower snake case, and each typed
 * value helper passes its value through WithValue, which sets the value and the type together.
 */
namespace Peldera.Logging.Metrics.Extensions;

using System.Linq;

public static class MetricBuilderExtensions
{
    public static IMetricBuilder WithDimension(this IMetricBuilder metricBuilder, string key, string value)
    {
        // Null or empty keys are skipped without error, but a whitespace-only key still goes
        // through.
        if (string.IsNullOrEmpty(key))
        {
            return metricBuilder;
        }

        value ??= "";
        key   =  StripKey(key);

        // Dictionary.Add throws when the normalised key already exists, so "UserId" and "User.Id"
        // collide because both become "user_id".
        metricBuilder.Metric.Dimensions.Add(key, value);
        return metricBuilder;
    }

    public static IMetricBuilder WithValue(this IMetricBuilder metricBuilder, double value, MetricType type)
    {
        metricBuilder.Metric.Value = value;
        metricBuilder.Metric.Type  = type;
        return metricBuilder;
    }

    public static IMetricBuilder WithCountValue(this IMetricBuilder metricBuilder, double value = 1)
    {
        return metricBuilder.WithValue(value, MetricType.Count);
    }

    public static IMetricBuilder WithPercentageValue(this IMetricBuilder metricBuilder, double value)
    {
        return metricBuilder.WithValue(value, MetricType.Percentage);
    }

    public static IMetricBuilder WithBytesValue(this IMetricBuilder metricBuilder, double value)
    {
        return metricBuilder.WithValue(value, MetricType.Bytes);
    }

    public static IMetricBuilder WithMillisecondsValue(this IMetricBuilder metricBuilder, double value)
    {
        return metricBuilder.WithValue(value, MetricType.Milliseconds);
    }

    public static IMetricBuilder WithMillisecondsValue(this IMetricBuilder metricBuilder, TimeSpan value)
    {
        return metricBuilder.WithValue(value.TotalMilliseconds, MetricType.Milliseconds);
    }

    private static string StripKey(string key)
    {
        key = key.Replace(".", "");
        // Each uppercase letter after the first character gets a leading underscore, and then
        // everything is lowercased: "Http.StatusCode" becomes "HttpStatusCode" and then
        // "http_status_code".
        return string.Concat(key.Select((x, i) => i > 0 && char.IsUpper(x) ? "_" + x : x.ToString())).ToLower();
    }
}
