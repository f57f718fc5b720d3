namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

/// <summary>
/// The first extractor that recognises the file's leading bytes, or null when none does.
/// </summary>
public sealed class FileExtractorFactory : IFileExtractorFactory
{
	private readonly IEnumerable<IFileExtractor> _extractors;

	public FileExtractorFactory(IEnumerable<IFileExtractor> extractors)
	{
		_extractors = extractors;
	}

	public async Task<IFileExtractor> GetExtractor(string archivePath)
	{
		foreach (var extractor in _extractors)
		{
			if (await extractor.CanExtract(archivePath))
				return extractor;
		}

		return null;
	}
}
