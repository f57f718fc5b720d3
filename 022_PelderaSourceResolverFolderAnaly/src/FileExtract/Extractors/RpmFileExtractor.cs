/*
 * Unpacks RPM package contents into a folder. Entries are read asynchronously from the package
 * stream. Each entry increments a count that is checked against the budget's maximum, has its
 * resolved destination confined to the extraction root, and gets its parent directories created.
 * Each entry is then copied through a pooled buffer while the written bytes are charged to the
 * budget. The running output total is divided by the package stream's position to cap the
 * compression ratio.
 */
using System.Buffers;
using System.IO.Abstractions;
using Community.Archives.Rpm;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;

public sealed class RpmFileExtractor : BaseFileExtractor
{
	private readonly IFileSystem _fileSystem;

	public RpmFileExtractor(IFileSystem fileSystem) : base(fileSystem)
	{
		_fileSystem = fileSystem;
	}

	public override async Task Extract(
		string archivePath, 
		string extractedFolderPath, 
		ExtractionBudget extractionBudget,
		string? filter = null)
	{
		await using var rpmFileStream = _fileSystem.File.OpenRead(archivePath);

		// The reader is given the single pattern ".*". The filter argument is not passed on here.
		var entries = new RpmArchiveReader()
			.GetFileEntriesAsync(rpmFileStream, [".*"]); 

		var root = _fileSystem.Path.GetFullPath(extractedFolderPath);
		// A separator is appended so a sibling such as "/data/out2" cannot pass as being inside
		// "/data/out".
		var rootWithSep = root.EndsWith(_fileSystem.Path.DirectorySeparatorChar)
			? root
			: $"{root}{_fileSystem.Path.DirectorySeparatorChar}";
		
		int entryCount = 0;
		long totalUncompressedSize = 0;

		var buffer = ArrayPool<byte>.Shared.Rent(64 * 1024);
		try
		{
			await foreach (var entry in entries)
			{
				entryCount++;
				if (entryCount > extractionBudget.MaxEntries)
					throw new InvalidOperationException($"The number of entries in the archive exceeds the maximum allowed number of entries ({extractionBudget.MaxEntries})");
				
				var destination = _fileSystem.Path.GetFullPath(
					_fileSystem.Path.Combine(root, entry.Name));

				if (!destination.StartsWith(rootWithSep))
					throw new InvalidOperationException($"Entry path escapes extraction root: {entry.Name}");

				// If GetDirectoryName returns null, an empty string is passed instead.
				_fileSystem.Directory.CreateDirectory(
					_fileSystem.Path.GetDirectoryName(destination) ?? string.Empty);

				await using var output = _fileSystem.File.Create(destination);

				int read;
				while ((read = await entry.Content.ReadAsync(buffer)) > 0)
				{
					extractionBudget.Consume(read);
					totalUncompressedSize += read;
					output.Write(buffer, 0, read);

					// The ratio compares output so far with how far the package stream has been
					// read. For example, 500,000 bytes out after 5,000 bytes read is 100.
					if (rpmFileStream.Position > 0 && (float)totalUncompressedSize / rpmFileStream.Position > extractionBudget.MaxRatio)
						throw new InvalidOperationException($"The compression ratio of the archive exceeds the maximum allowed ratio of {extractionBudget.MaxRatio}.");
				}
			}
		}
		finally
		{
			ArrayPool<byte>.Shared.Return(buffer, true);
		}
	}

	protected override bool ValidateMagicBytes(int read, byte[] buffer)
		=> (read >= 4 && buffer[0] == 0xED && buffer[1] == 0xAB && buffer[2] == 0xEE && buffer[3] == 0xDB);
}
