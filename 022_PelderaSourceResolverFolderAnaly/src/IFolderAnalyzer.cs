/*
 * Contract for analyzing a folder from one parameters object, returning either its file metadata
 * list or a sequence of file strings.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.FolderAnalysis;

public interface IFolderAnalyzer
{
    Task<IReadOnlyList<FileMetadata>> CollectFileMetadata(FolderAnalyzerParameters parameters);
	Task<IEnumerable<string>> CollectFilesList(FolderAnalyzerParameters parameters);
}
