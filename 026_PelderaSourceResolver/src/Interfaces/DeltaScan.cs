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

public interface IPackageManagerFileGroupManager
{
    IDictionary<string, PackageManagerFileGroup> GenerateFileGroups(IReadOnlyCollection<FileMetadata> filesMetadata,
        IReadOnlyCollection<ManifestResolvingConfiguration> manifestsConfigurations, List<string> configurationFiles,
        IReadOnlyCollection<FileMetadata> configurationFilesMetadata);
}

public interface IFileGroupHashCalculator
{
    IEnumerable<PackageManagerFileGroupResult> CalculatePackageManagerFileGroupHash(
        IDictionary<string, PackageManagerFileGroup> packageManagerFileGroups, bool ffDeltaScanEnable, int ffDeltaScanTtl);
}

/// <summary>
/// The files whose content decides one package manager's delta-scan hash.
/// </summary>
public sealed record PackageManagerFileGroup(HashSet<FileMetadata> Files, bool FixedPackagesVersions);

public sealed record PackageManagerFileGroupResult(string PackageManager, string Hash, bool FixedPackagesVersions);
