/*
 * Contract for registering file metadata keyed by a destination path and reading every registered
 * entry back as a read-only dictionary.
 */
using System.Collections.ObjectModel;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.FolderAnalysis;

public interface IConfigurationFileMetadataProvider
{
	void RegisterMetadata(string destinationPath, FileMetadata metadata);
	ReadOnlyDictionary<string, FileMetadata> GetAllMetadata();
}
