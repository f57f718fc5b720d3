using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.FolderAnalysis;

/// <summary>
/// One per scan; a repeated destination path keeps the latest metadata.
/// </summary>
public sealed class ConfigurationFileMetadataProvider : IConfigurationFileMetadataProvider
{
	private readonly ConcurrentDictionary<string, FileMetadata> _metadata = new();

	public void RegisterMetadata(string destinationPath, FileMetadata metadata) => _metadata[destinationPath] = metadata;

	public ReadOnlyDictionary<string, FileMetadata> GetAllMetadata() => new(new Dictionary<string, FileMetadata>(_metadata));
}
