using Newtonsoft.Json;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

/// <summary>
/// CycloneDX 1.6 JSON document, with only the fields the generator fills.
/// </summary>
public sealed class SbomResult
{
    [JsonProperty("bomFormat")] public string BomFormat { get; set; }
    [JsonProperty("specVersion")] public string SpecVersion { get; set; }
    [JsonProperty("serialNumber")] public string SerialNumber { get; set; }
    [JsonProperty("version")] public int Version { get; set; }
    [JsonProperty("metadata")] public SbomMetadata Metadata { get; set; }
    [JsonProperty("components")] public List<SbomComponent> Components { get; set; }
    [JsonProperty("dependencies")] public List<SbomDependency> Dependencies { get; set; }
}

public sealed class SbomMetadata
{
    [JsonProperty("timestamp")] public string Timestamp { get; set; }
    [JsonProperty("tools")] public SbomTools Tools { get; set; }
    [JsonProperty("component")] public SbomMetadataComponent Component { get; set; }
}

public sealed class SbomTools
{
    [JsonProperty("components")] public List<SbomMetadataComponent> Components { get; set; }
}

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

public sealed class SbomProperty
{
    [JsonProperty("name")] public string Name { get; set; }
    [JsonProperty("value")] public string Value { get; set; }
}

public sealed class SbomEvidence
{
    [JsonProperty("identity")] public List<SbomIdentity> Identity { get; set; }
}

public sealed class SbomIdentity
{
    [JsonProperty("field")] public string Field { get; set; }
    [JsonProperty("methods")] public List<SbomMethod> Methods { get; set; }
}

public sealed class SbomMethod
{
    [JsonProperty("technique")] public string Technique { get; set; }
    [JsonProperty("confidence")] public double Confidence { get; set; }
    [JsonProperty("value")] public string Value { get; set; }
}

public sealed class SbomDependency
{
    [JsonProperty("ref")] public string Ref { get; set; }
    [JsonProperty("dependsOn")] public List<string> DependsOn { get; set; }
}
