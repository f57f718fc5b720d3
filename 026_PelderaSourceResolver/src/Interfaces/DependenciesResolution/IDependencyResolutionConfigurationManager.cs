/*
 * Builds the resolution configuration for the given relative paths under a base directory, and
 * gives one pattern covering the files resolvers require.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Interfaces.DependenciesResolution;

public interface IDependencyResolutionConfigurationManager
{
    Task<DependencyResolutionConfiguration> GenerateDependencyResolutionConfiguration(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory);
    ScanFilePattern GetAllResolverRequiredFilesPattern();
}
