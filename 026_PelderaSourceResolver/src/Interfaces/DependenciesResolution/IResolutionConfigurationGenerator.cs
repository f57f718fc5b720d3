/*
 * Produces resolving configurations for the given manifest files and lists the configuration
 * files, both asynchronously.
 */
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Interfaces.DependenciesResolution;

public interface IResolutionConfigurationGenerator
{
    Task<IReadOnlyCollection<ManifestResolvingConfiguration>> GetConfigurationsForManifestFiles(IEnumerable<FileMetadata> files);
    Task<List<string>> GetConfigurationFiles();
}
