using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

public sealed class FingerprintService : IFingerprintService
{
	private readonly IFileSystem _fileSystem;
	private readonly IEnumerable<IFingerprintCollector> _collectors;

	public FingerprintService(IFileSystem fileSystem, IEnumerable<IFingerprintCollector> collectors)
	{
		_fileSystem = fileSystem;
		_collectors = collectors;
	}

	public async Task<IReadOnlyCollection<Fingerprint>> CollectFingerprintsAsync(string fullPath)
	{
		var fingerprints = new List<Fingerprint>();
		foreach (var collector in _collectors.Where(collector => collector.ShouldCollectFingerprints(fullPath)))
			fingerprints.Add(await collector.CollectFileFingerprintAsync(fullPath));
		return fingerprints;
	}

	/// <summary>
	/// A binary file (a NUL byte in its first 8000 bytes, as git tells them apart) is known only by
	/// its fingerprints, unlike a manifest, which is read.
	/// </summary>
	public bool IsFingerprint(string fullPath)
	{
		using var stream = _fileSystem.File.OpenRead(fullPath);
		var buffer = new byte[8000];
		var read = stream.ReadAtLeast(buffer, buffer.Length, false);
		return Array.IndexOf(buffer, (byte)0, 0, read) >= 0;
	}
}
