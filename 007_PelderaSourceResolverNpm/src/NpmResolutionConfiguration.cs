/*
 * Lists the file names the npm resolver claims, package.json and its two lock file forms; each
 * read builds a fresh pattern.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Npm;

public sealed class NpmResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => new(new[]
    {
        "package.json",
        "package-lock.json",
        "npm-shrinkwrap.json"
    });
}
