/*
 * Contract for one fingerprint type: a per-path check of whether to collect, plus async collection
 * of a single file's fingerprint.
 */
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

public interface IFingerprintCollector
{
	FingerprintType FingerprintType { get; }
	Task<Fingerprint> CollectFileFingerprintAsync(string filePath);
	bool ShouldCollectFingerprints(string filePath);
}
