/*
 * Lists the project's files that pass the include and exclude patterns, then builds a metadata
 * record for each one with its relative path, size, binary flag and fingerprints.
 * CollectFileMetadata calls CollectFilesList, which can first unpack archives inside the project
 * and then walks the tree recursively from the project path. Both methods read the project
 * context, so the relative paths from the walk are combined with the same project path they were
 * made relative to. Folders are pruned only by the exclude patterns that contain no '/', while
 * each file is still checked against every pattern.
 */
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.SourceResolver.FolderAnalysis.FileExtract;
using Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.FolderAnalysis;

public sealed class FolderAnalyzer : IFolderAnalyzer
{
	private readonly IFileSystem _fileSystem;
	private readonly IProjectContextProvider _projectContextProvider;
	private readonly ICompressedFileExtractor _compressedFileExtractor;
	private readonly IFingerprintService _fingerprintService;

	public FolderAnalyzer(IFileSystem fileSystem, IProjectContextProvider projectContextProvider,
		ICompressedFileExtractor compressedFileExtractor, IFingerprintService fingerprintService)
	{
		_fileSystem = fileSystem;
		_projectContextProvider = projectContextProvider;
		_compressedFileExtractor = compressedFileExtractor;
		_fingerprintService = fingerprintService;
	}

	public async Task<IReadOnlyList<FileMetadata>> CollectFileMetadata(FolderAnalyzerParameters parameters)
	{
		var projectPath = _projectContextProvider.GetProjectContext().ProjectPath;
		var metadata = new List<FileMetadata>();
		foreach (var relativePath in await CollectFilesList(parameters))
		{
			// Walk made every path relative to projectPath, so combining the two gives back the
			// file's full path.
			var fullPath = _fileSystem.Path.Combine(projectPath, relativePath);
			// The fingerprint service opens the file once to read up to 8000 bytes for
			// IsFingerprint, and again once for each collector that accepts the path.
			metadata.Add(new FileMetadata
			{
				RelativePath = relativePath,
				Size = _fileSystem.FileInfo.New(fullPath).Length,
				IsFingerprint = _fingerprintService.IsFingerprint(fullPath),
				Fingerprints = await _fingerprintService.CollectFingerprintsAsync(fullPath)
			});
		}

		return metadata;
	}

	/// <summary>
	/// Relative paths of the files matching IncludePattern and neither exclude pattern. Archives are
	/// first unpacked next to themselves when ExtractArchives is set (to anything but "false").
	/// </summary>
	public async Task<IEnumerable<string>> CollectFilesList(FolderAnalyzerParameters parameters)
	{
		var (projectPath, scanArguments) = _projectContextProvider.GetProjectContext();
		if (!scanArguments.ExtractArchives.IsNullOrWhitespace() && !scanArguments.ExtractArchives.EqualsIgnoreCase("false"))
			await _compressedFileExtractor.ExtractArchives(projectPath);

		// Exclude patterns without '/' match a name anywhere in the path, so a folder they match
		// (e.g. node_modules) holds only excluded files and is not entered.
		var folderExcludePattern = new ScanFilePattern(parameters.ExcludePattern.Patterns
			.Concat(parameters.UserExcludePattern.Patterns).Where(pattern => !pattern.Contains('/')));
		// ToList runs the lazy recursive walk immediately, so directory enumeration errors are
		// raised here and callers that enumerate the result more than once do not walk the tree
		// again.
		return Walk(projectPath, projectPath, folderExcludePattern, parameters).ToList();
	}

	/// <summary>
	/// Recursive iterator that yields a folder's files first and then descends depth-first into
	/// each subfolder the folder pattern does not exclude. Paths are relative to root, not to the
	/// current folder: with root /p, the file /p/src/a.py yields src/a.py.
	/// </summary>
	private IEnumerable<string> Walk(string root, string folder, ScanFilePattern folderExcludePattern, FolderAnalyzerParameters parameters)
	{
		foreach (var file in _fileSystem.Directory.EnumerateFiles(folder))
		{
			var relativePath = _fileSystem.Path.GetRelativePath(root, file);
			if (!parameters.ExcludePattern.IsMatchingAnyPattern(relativePath) && !parameters.UserExcludePattern.IsMatchingAnyPattern(relativePath)
			    && parameters.IncludePattern.IsMatchingAnyPattern(relativePath))
				yield return relativePath;
		}

		// A subfolder's path, such as src/node_modules, is tested relative to root. Pattern-less
		// path segments therefore match wherever they appear in the tree.
		foreach (var directory in _fileSystem.Directory.EnumerateDirectories(folder)
			         .Where(directory => !folderExcludePattern.IsMatchingAnyPattern(_fileSystem.Path.GetRelativePath(root, directory))))
		foreach (var relativePath in Walk(root, directory, folderExcludePattern, parameters))
			yield return relativePath;
	}
}
