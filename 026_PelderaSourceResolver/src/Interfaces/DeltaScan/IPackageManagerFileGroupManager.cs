/*
 * Groups the scanned files by package manager, using the same four inputs the delta-scan analyzer
 * takes. The returned dictionary is the input IFileGroupHashCalculator expects.
 */
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Interfaces.DeltaScan;

public interface IPackageManagerFileGroupManager
{
    IDictionary<string, PackageManagerFileGroup> GenerateFileGroups(IReadOnlyCollection<FileMetadata> filesMetadata,
        IReadOnlyCollection<ManifestResolvingConfiguration> manifestsConfigurations, List<string> configurationFiles,
        IReadOnlyCollection<FileMetadata> configurationFilesMetadata);
}
