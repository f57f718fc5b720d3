using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

/// <summary>
/// Unpacks each archive into "&lt;archive&gt;_extracted" beside it, ExtractDepth levels deep, and
/// returns those folders. The folders are deleted with the scan's project context.
/// </summary>
public sealed class CompressedFileExtractor : ICompressedFileExtractor
{
	// Shared by all the archives of one call: bytes written in total; entries and ratio per archive.
	private const long MaxExtractedBytes = 2L * 1024 * 1024 * 1024;
	private const int MaxEntries = 50_000;
	private const float MaxRatio = 100;
	private const string ExtractedFolderSuffix = "_extracted";

	private readonly IFileSystem _fileSystem;
	private readonly IProjectContextProvider _projectContextProvider;
	private readonly IFileExtractorFactory _fileExtractorFactory;
	private readonly IExtendedLogger _logger;
	private readonly IOperatingSystemProvider _operatingSystemProvider;

	public CompressedFileExtractor(IFileSystem fileSystem, IProjectContextProvider projectContextProvider,
		IFileExtractorFactory fileExtractorFactory, IExtendedLogger logger, IOperatingSystemProvider operatingSystemProvider)
	{
		_fileSystem = fileSystem;
		_projectContextProvider = projectContextProvider;
		_fileExtractorFactory = fileExtractorFactory;
		_logger = logger;
		_operatingSystemProvider = operatingSystemProvider;
	}

	public async Task<IReadOnlyList<string>> ExtractArchives(string projectPath)
	{
		var scanArguments = _projectContextProvider.GetProjectContext().ScanArguments;
		var excludePattern = DefaultExcludePatterns.GetAdditionalScanExcludePattern(scanArguments);
		excludePattern.AppendPatterns(scanArguments.ExcludePatterns ?? new ScanFilePattern());
		var budget = new ExtractionBudget(MaxExtractedBytes, MaxEntries, MaxRatio);

		var extractedFolders = new List<string>();
		IReadOnlyList<string> folders = [projectPath];
		// Each level looks for archives only in what the level before unpacked.
		for (var depth = 0; depth < Math.Max(1, scanArguments.ExtractDepth) && folders.Count > 0; depth++)
		{
			var archives = folders.SelectMany(folder => _fileSystem.Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
				.Where(path => IsIncluded(path, scanArguments) && !excludePattern.IsMatchingAnyPattern(_fileSystem.Path.GetRelativePath(projectPath, path)))
				.ToList();
			var extracted = new List<string>();
			foreach (var archivePath in archives)
			{
				if (await TryExtract(archivePath, archivePath + ExtractedFolderSuffix, budget))
					extracted.Add(archivePath + ExtractedFolderSuffix);
			}

			extractedFolders.AddRange(extracted);
			folders = extracted;
		}

		return extractedFolders;
	}

	// With IncludeArchiveFiles empty every file with an extension is tried; its leading bytes decide.
	private bool IsIncluded(string path, IScanArguments scanArguments)
	{
		if (!_fileSystem.Path.HasExtension(path))
			return scanArguments.IncludeExtensionlessArchives;
		var fileName = _fileSystem.Path.GetFileName(path);
		return !scanArguments.IncludeArchiveFiles.Any()
		       || scanArguments.IncludeArchiveFiles.Any(extension => fileName.EndsWith($".{extension}", StringComparison.OrdinalIgnoreCase));
	}

	private async Task<bool> TryExtract(string archivePath, string extractedFolderPath, ExtractionBudget budget)
	{
		var folder = new DisposableFolder(extractedFolderPath, _logger, _operatingSystemProvider, _fileSystem);
		try
		{
			var extractor = await _fileExtractorFactory.GetExtractor(archivePath);
			if (extractor is null)
				return false;

			await extractor.Extract(archivePath, extractedFolderPath, budget);
			_projectContextProvider.GetProjectContext().AddOrUpdateContextValue(extractedFolderPath, () => folder, _ => folder);
			return true;
		}
		catch (Exception e)
		{
			// An archive over the budget, unsafe or broken is skipped, with whatever it had written.
			_logger.Warning($"Could not extract archive {archivePath}", e);
			folder.Dispose();
			return false;
		}
	}
}
