using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

/// <summary>
/// Resolves one manifest; registered under the name its options carry in DependencyResolver.
/// </summary>
public interface IDependencyResolver
{
    Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath,
        ResolveOptions resolveOptions);
}
