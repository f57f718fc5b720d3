namespace Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

/// <summary>
/// The hash a fingerprint value was computed with.
/// </summary>
public enum FingerprintType
{
    Sha1,
    Sha256
}
