using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

/// <summary>
/// The files a package manager needs to see in the scanned folder.
/// </summary>
public interface IResolutionConfiguration
{
    ScanFilePattern SupportedFilePatterns { get; }
}
