/*
 * Declares Podfile and Podfile.lock as the file names CocoaPods scanning picks up; the getter
 * builds a new ScanFilePattern on each read.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.CocoaPods;

public sealed class CocoaPodsResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns { get => new ScanFilePattern(new[] { Constants.ManifestFileName, Constants.LockFileName }); }
}
