/*
 * Streams a gzip-compressed tar archive into a folder. The file is read through a GZip stream and
 * then a tar reader. Each entry counts against the budget's entry limit, must resolve inside the
 * extraction root, and is copied through one pooled 64 KiB buffer. Written bytes are charged to
 * the budget and checked against a compression-ratio cap. The work runs synchronously and returns
 * an already completed task.
 */
using System.Buffers;
using System.Text;
using System.IO.Abstractions;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;

public sealed class GzFileExtractor: BaseFileExtractor
{
	private readonly IFileSystem _fileSystem;

	public GzFileExtractor(IFileSystem fileSystem) : base(fileSystem)
	{
		_fileSystem = fileSystem;
	}
	
	public override Task Extract(string archivePath, string extractedFolderPath, ExtractionBudget extractionBudget, string? filter = null)
	{
		using var stream = _fileSystem.File.OpenRead(archivePath);
		using var gzip = new GZipInputStream(stream);
		using var tarInputStream = new TarInputStream(gzip, Encoding.UTF8);

		var rootFolder = _fileSystem.Path.GetFullPath(extractedFolderPath);
		// The trailing separator makes the prefix test exact: with root "/tmp/out", the path
		// "/tmp/out2/a" starts with "/tmp/out" but not with "/tmp/out/".
		var rootWithSep = rootFolder.EndsWith(_fileSystem.Path.DirectorySeparatorChar)
			? rootFolder
			: $"{rootFolder}{_fileSystem.Path.DirectorySeparatorChar}";

		var buffer = ArrayPool<byte>.Shared.Rent(64 * 1024);
		var entryCount = 0;
		long totalUncompressedSize = 0;
		
		try
		{
			TarEntry entry;
			while ((entry = tarInputStream.GetNextEntry()) is not null)
			{
				entryCount++;
				if(entryCount > extractionBudget.MaxEntries)
					throw new InvalidOperationException($"The number of entries in the archive exceeds the maximum allowed number of entries ({extractionBudget.MaxEntries}).");

				// A name such as "../x" resolves to "/tmp/x" under root "/tmp/out". It fails the
				// prefix test and throws before anything is written.
				var destinationPath = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(rootFolder, entry.Name));

				if (!destinationPath.StartsWith(rootWithSep))
					throw new InvalidOperationException($"Entry path escapes extraction root: {entry.Name}");

				if (entry.IsDirectory)
				{
					_fileSystem.Directory.CreateDirectory(destinationPath);
					continue;
				}

				// The header's declared size is checked against the budget before the output file
				// is created. The bytes actually read are still charged below.
				extractionBudget.EnsureCanConsume(entry.Size);

				_fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(destinationPath)!);
				using var output = _fileSystem.File.Create(destinationPath);

				int read;
				while ((read = tarInputStream.Read(buffer, 0, buffer.Length)) > 0)
				{
					extractionBudget.Consume(read);
					totalUncompressedSize +=  read;
					
					output.Write(buffer, 0, read);

					// stream.Position counts raw file bytes consumed so far. For example,
					// 1,000,000 bytes written after 10,000 bytes read gives a ratio of 100, which
					// throws when MaxRatio is below 100. The Position check avoids division by
					// zero.
					if (stream.Position > 0 && (float)totalUncompressedSize / stream.Position > extractionBudget.MaxRatio)
						throw new InvalidOperationException($"The compression ratio of the archive exceeds the maximum allowed ratio of {extractionBudget.MaxRatio}.");
				}
			}
		}
		finally
		{
			// The buffer is cleared on return, so extracted content does not stay in the shared
			// pool.
			ArrayPool<byte>.Shared.Return(buffer, true);
		}

		return Task.CompletedTask;
	}

	protected override bool ValidateMagicBytes(int read, byte[] buffer)
		=> read >= 2 && buffer[0] == 0x1F && buffer[1] == 0x8B;
}
