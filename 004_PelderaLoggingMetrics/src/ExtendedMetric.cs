/*
 * Holds one metric's name, type, value and dimension and measurement maps, starting from an empty
 * state that the builder extensions fill in before the metric is logged.
 */
namespace Peldera.Logging.Metrics;

using System;
using System.Collections.Generic;
using JetBrains.Annotations;

[PublicAPI]
public class ExtendedMetric : IMetric
{
    public string                      Name        { get; set; }
    public MetricType                  Type        { get; set; }
    public double                      Value       { get; set; }
    public Dictionary<string, string>  Dimensions  { get; set; }
    public Dictionary<string, double>  Measurements { get; set; }

    public ExtendedMetric(string name)
    {
        // A null, empty or whitespace name throws here, so every instance has a usable name.
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        Name          = name;
        // Type stays Empty and Value stays 0 until a WithValue-style call sets both together.
        Type          = MetricType.Empty;
        Value         = 0;
        Dimensions    = new Dictionary<string, string>();
        Measurements  = new Dictionary<string, double>();
    }
}
