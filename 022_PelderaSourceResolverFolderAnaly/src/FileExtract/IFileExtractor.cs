/*
 * Contract for one archive format: a content check by path, then extraction under a budget.
 */
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

public interface IFileExtractor
{
	Task<bool> CanExtract(string archivePath);
	Task Extract(string archivePath, string extractedFolderPath, ExtractionBudget extractionBudget, string? filter = null);
}
