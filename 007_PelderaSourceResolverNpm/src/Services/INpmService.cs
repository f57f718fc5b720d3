using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Npm.Services;

/// <summary>
/// Adds the dependencies of the package.json in workingDirectory to the resolution service.
/// </summary>
public interface INpmService
{
    Task ResolveDependencies(IDependencyResolutionService dependencyResolutionService, string workingDirectory,
        NpmResolveOptions resolveOptions, INpmCommandProvider commandProvider);
}
