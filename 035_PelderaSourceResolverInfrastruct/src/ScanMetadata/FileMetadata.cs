using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.Infrastructure.ScanMetadata;

/// <summary>
/// One file found by the folder analysis, relative to the scanned folder.
/// </summary>
public sealed class FileMetadata
{
    public string RelativePath { get; set; }
    public long Size { get; set; }
    public bool IsFingerprint { get; set; }
    public IReadOnlyCollection<Fingerprint> Fingerprints { get; set; } = [];
}
