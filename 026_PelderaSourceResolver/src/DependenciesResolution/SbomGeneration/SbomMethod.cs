/*
 * One identification method: its technique, a confidence stored as a double, and the value found.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

public sealed class SbomMethod
{
    [JsonProperty("technique")] public string Technique { get; set; }
    [JsonProperty("confidence")] public double Confidence { get; set; }
    [JsonProperty("value")] public string Value { get; set; }
}
