/*
 * Chooses an IFileExtractor for a given archive path asynchronously.
 */
namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

public interface IFileExtractorFactory
{
	Task<IFileExtractor> GetExtractor(string archivePath);
}
