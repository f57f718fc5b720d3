/*
 * Tells the scan which files belong to Gradle: the build and settings file names, joined by a
 * comma.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Gradle;

public sealed class GradleResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => new($"{Constants.BuildFileName},{Constants.SettingsFileName}");
}
