/*
 * The tools block: the tools that produced the document, as metadata components.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

public sealed class SbomTools
{
    [JsonProperty("components")] public List<SbomMetadataComponent> Components { get; set; }
}
