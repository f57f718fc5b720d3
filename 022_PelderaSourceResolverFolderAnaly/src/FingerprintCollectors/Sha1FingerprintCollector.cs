/*
 * Tags each existing file with a Sha1-type fingerprint whose value is whatever CalculateSha1
 * returns for the file's content stream. FingerprintService checks ShouldCollectFingerprints
 * before calling CollectFileFingerprintAsync, so a path that no longer exists yields no
 * fingerprint instead of failing on open.
 */
using System.IO.Abstractions;
using DormeVia.FileHashing.Extensions;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

public sealed class Sha1FingerprintCollector : IFingerprintCollector
{
	private readonly IFileSystem _fileSystem;

	public Sha1FingerprintCollector(IFileSystem fileSystem)
	{
		_fileSystem = fileSystem;
	}

	public FingerprintType FingerprintType => FingerprintType.Sha1;

	public Task<Fingerprint> CollectFileFingerprintAsync(string filePath)
	{
		using var stream = _fileSystem.File.OpenRead(filePath);
		// The value is computed synchronously while the stream is still open, so the returned task
		// has already completed.
		return Task.FromResult(new Fingerprint { Type = FingerprintType, Value = stream.CalculateSha1() });
	}

	public bool ShouldCollectFingerprints(string filePath) => _fileSystem.File.Exists(filePath);
}
