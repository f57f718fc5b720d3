/*
 * Resolves one manifest's configuration into its package manager's resolution results.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Interfaces.DependenciesResolution;

public interface IDependencyResolvingService
{
    Task<PackageManagerResolutionResults> ResolveDependenciesConfig(ManifestResolvingConfiguration config);
}
