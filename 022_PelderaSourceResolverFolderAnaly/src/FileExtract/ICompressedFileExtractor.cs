/*
 * Contract for extracting archives given a project path, returning a read-only list of strings.
 */
namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

public interface ICompressedFileExtractor
{
	Task<IReadOnlyList<string>> ExtractArchives(string projectPath);
}
