/*
 * The delta-scan decision contract. CloudScanExecutor calls GetDeltaScanInfo with its scan
 * arguments and the analyzer step's inputs unchanged, and the returned DeltaScanInfo becomes the
 * step's result.
 */
using Peldera.SourceResolver.Infrastructure.DeltaScan;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Interfaces.DeltaScan;

public interface IDeltaScanAnalyzer
{
    Task<DeltaScanInfo> GetDeltaScanInfo(IScanArguments scanArguments, IReadOnlyCollection<FileMetadata> filesMetadata,
        IReadOnlyCollection<ManifestResolvingConfiguration> manifestsConfiguration, List<string> configurationFiles,
        IReadOnlyCollection<FileMetadata> configurationFilesMetadata);
}
