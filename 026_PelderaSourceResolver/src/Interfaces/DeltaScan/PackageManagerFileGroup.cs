using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.Interfaces.DeltaScan;

/// <summary>
/// The files whose content decides one package manager's delta-scan hash.
/// </summary>
public sealed record PackageManagerFileGroup(HashSet<FileMetadata> Files, bool FixedPackagesVersions);
