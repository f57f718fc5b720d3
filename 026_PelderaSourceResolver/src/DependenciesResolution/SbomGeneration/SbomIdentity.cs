/*
 * One identity entry: the field it concerns and the methods that established it.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

public sealed class SbomIdentity
{
    [JsonProperty("field")] public string Field { get; set; }
    [JsonProperty("methods")] public List<SbomMethod> Methods { get; set; }
}
