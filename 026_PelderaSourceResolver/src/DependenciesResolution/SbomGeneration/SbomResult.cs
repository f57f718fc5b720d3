/*
 * Serialized by Newtonsoft under the CycloneDX names in JsonProperty; dependency entries point at
 * components by bom-ref.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

/// <summary>
/// CycloneDX 1.6 JSON document, with only the fields the generator fills.
/// </summary>
public sealed class SbomResult
{
    /// <summary>
    /// Unlike SbomComponent, this class has no null-value handling, so unset properties are written
    /// as null.
    /// </summary>
    [JsonProperty("bomFormat")] public string BomFormat { get; set; }
    [JsonProperty("specVersion")] public string SpecVersion { get; set; }
    [JsonProperty("serialNumber")] public string SerialNumber { get; set; }
    [JsonProperty("version")] public int Version { get; set; }
    [JsonProperty("metadata")] public SbomMetadata Metadata { get; set; }
    [JsonProperty("components")] public List<SbomComponent> Components { get; set; }
    [JsonProperty("dependencies")] public List<SbomDependency> Dependencies { get; set; }
}
