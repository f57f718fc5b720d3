/*
 * A component's evidence, given as a list of identity entries.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

public sealed class SbomEvidence
{
    [JsonProperty("identity")] public List<SbomIdentity> Identity { get; set; }
}
