/*
 * Pairs one hash value with the FingerprintType it was computed with.
 */
namespace Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

public sealed class Fingerprint
{
    public FingerprintType Type { get; set; }
    public string Value { get; set; }
}
