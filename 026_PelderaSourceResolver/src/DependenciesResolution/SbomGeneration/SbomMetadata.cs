/*
 * The document's metadata block: its timestamp, the producing tools, and the scanned project as a
 * component.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

public sealed class SbomMetadata
{
    [JsonProperty("timestamp")] public string Timestamp { get; set; }
    [JsonProperty("tools")] public SbomTools Tools { get; set; }
    [JsonProperty("component")] public SbomMetadataComponent Component { get; set; }
}
