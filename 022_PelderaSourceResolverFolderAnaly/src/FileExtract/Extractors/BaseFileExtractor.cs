/*
 * Base class for archive extractors. CanExtract opens the file, reads up to four leading bytes and
 * passes the byte count and the buffer to the subclass's ValidateMagicBytes. Each format supplies
 * its own Extract.
 */
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;

public abstract class BaseFileExtractor : IFileExtractor
{
	private readonly IFileSystem _fileSystem;

	public abstract Task Extract(string archivePath, string extractedFolderPath, ExtractionBudget extractionBudget, string? filter = null);
	protected abstract bool ValidateMagicBytes(int read, byte[] buffer);

	public BaseFileExtractor(IFileSystem fileSystem)
	{
		_fileSystem = fileSystem;
	}

	public async Task<bool> CanExtract(string archivePath)
	{
		var buffer = new byte[4];
		await using var stream = _fileSystem.File.OpenRead(archivePath);

		// A file shorter than four bytes gives a smaller read count, so each override checks read
		// before it looks at any byte.
		var read = await stream.ReadAsync(buffer);

		return ValidateMagicBytes(read, buffer);
	}
}
