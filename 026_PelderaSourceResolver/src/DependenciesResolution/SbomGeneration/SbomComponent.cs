using Newtonsoft.Json;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

/// <summary>
/// Nulls are left out: manifest file components have no version, purl or evidence.
/// </summary>
[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
public sealed class SbomComponent
{
    [JsonProperty("type")] public string Type { get; set; }
    [JsonProperty("bom-ref")] public string BomRef { get; set; }
    [JsonProperty("name")] public string Name { get; set; }
    [JsonProperty("version")] public string? Version { get; set; }
    [JsonProperty("purl")] public string? Purl { get; set; }
    [JsonProperty("properties")] public List<SbomProperty> Properties { get; set; }
    [JsonProperty("evidence")] public SbomEvidence? Evidence { get; set; }
}
