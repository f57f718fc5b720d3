/*
 * Service contract that tests whether a path is a fingerprint and collects the fingerprints for a
 * full path asynchronously.
 */
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

public interface IFingerprintService
{
	Task<IReadOnlyCollection<Fingerprint>> CollectFingerprintsAsync(string fullPath);
	bool IsFingerprint(string fullPath);
}
