/*
 * JSON-mapped shapes for the fingerprint signature file, with version, fingerprints and time, plus
 * a type/value signature pair, bound to lowercase keys through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.FingerprintsParser;

public sealed class FingerprintSignatureFile
{
    [JsonProperty("version")]
    public string Version { get; set; }

    [JsonProperty("fingerprints")]
    public IReadOnlyCollection<FingerprintObject> Fingerprints { get; set; }

    [JsonProperty("time")]
    public DateTime Time { get; set; }
}

public sealed class Signature
{
    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}
