/*
 * One dependency-graph entry: a component's bom-ref and the refs it depends on.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

public sealed class SbomDependency
{
    [JsonProperty("ref")] public string Ref { get; set; }
    [JsonProperty("dependsOn")] public List<string> DependsOn { get; set; }
}
