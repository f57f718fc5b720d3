using Newtonsoft.Json;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

/// <summary>
/// The scanned project, or a tool that produced the document.
/// </summary>
[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
public sealed class SbomMetadataComponent
{
    [JsonProperty("type")] public string Type { get; set; }
    [JsonProperty("bom-ref")] public string? BomRef { get; set; }
    [JsonProperty("name")] public string Name { get; set; }
    [JsonProperty("version")] public string? Version { get; set; }
}
