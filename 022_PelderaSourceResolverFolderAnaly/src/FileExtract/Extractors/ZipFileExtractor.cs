/*
 * Extracts a zip archive into a folder. The entry count is read from the archive directory and
 * checked before any file is written. Each entry's resolved path must stay inside the root.
 * Directories are created as they appear. Files are streamed through a pooled buffer, charged to
 * the budget and checked against a ratio of bytes written to the summed compressed sizes of the
 * entries opened so far.
 */
using System.Buffers;
using System.IO.Abstractions;
using ICSharpCode.SharpZipLib.Zip;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;

public sealed class ZipFileExtractor : BaseFileExtractor
{
	private readonly IFileSystem _fileSystem;

	public ZipFileExtractor(IFileSystem fileSystem) : base(fileSystem)
	{
		_fileSystem = fileSystem;
	}

	public override Task Extract(string archivePath, string extractedFolderPath, ExtractionBudget extractionBudget, string? filter = null)
	{
		using var stream = _fileSystem.File.OpenRead(archivePath);
		using var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(stream);
		// Closing the zip also closes the underlying file stream.
		zip.IsStreamOwner = true;

		if(zip.Count > extractionBudget.MaxEntries)
			throw new InvalidOperationException($"The number of entries in the archive exceeds the maximum allowed number of entries ({extractionBudget.MaxEntries}).");
		
		var root = _fileSystem.Path.GetFullPath(extractedFolderPath);
		var rootWithSep = root.EndsWith(_fileSystem.Path.DirectorySeparatorChar)
			? root
			: $"{root}{_fileSystem.Path.DirectorySeparatorChar}";

		var buffer = ArrayPool<byte>.Shared.Rent(64 * 1024);
		try
		{
			long totalUncompressedSize = 0;
			long totalCompressedSize = 0;
			
			foreach (ZipEntry entry in zip)
			{
				var destination = _fileSystem.Path.GetFullPath(
					_fileSystem.Path.Combine(root, entry.Name));

				// An ordinal comparison keeps culture rules out of the root prefix test.
				if (!destination.StartsWith(rootWithSep, StringComparison.Ordinal))
					throw new InvalidOperationException($"Entry path escapes extraction root: {entry.Name}");

				if (entry.IsDirectory)
				{
					_fileSystem.Directory.CreateDirectory(destination);
					continue;
				}

				_fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(destination)!);
				// The entry's declared compressed size is added before reading. The first entry's
				// chunks are therefore measured against a nonzero denominator unless that size is
				// zero.
				totalCompressedSize += entry.CompressedSize;

				using var input = zip.GetInputStream(entry);
				using var output = _fileSystem.File.Create(destination);

				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					extractionBudget.Consume(read);
					totalUncompressedSize += read;
					
					output.Write(buffer, 0, read);
					
					// For example, entries with 1,000 compressed bytes in total that have produced
					// 150,000 bytes give a ratio of 150, which throws if MaxRatio is 100.
					if (totalCompressedSize > 0 && (float)totalUncompressedSize / totalCompressedSize > extractionBudget.MaxRatio)
						throw new InvalidOperationException($"The compression ratio of the archive exceeds the maximum allowed ratio of {extractionBudget.MaxRatio}.");
				}
			}
		}
		finally
		{
			ArrayPool<byte>.Shared.Return(buffer, true);
		}

		return Task.CompletedTask;
	}

	protected override bool ValidateMagicBytes(int read, byte[] buffer)
		=> (read >= 2 && buffer[0] == 0x50 && buffer[1] == 0x4B); // 'PK'
}
