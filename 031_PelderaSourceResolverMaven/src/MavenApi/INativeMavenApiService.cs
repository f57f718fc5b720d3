using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Maven.MavenApi;

/// <summary>
/// Gathers whatever dependency results can still be obtained from a Maven workspace, even when full
/// resolution is not possible.
/// </summary>
public interface INativeMavenApiService
{
    /// <summary>
    /// Attempts to resolve whatever can be resolved within a Maven workspace.
    /// </summary>
    /// <param name="dependencyResolutionService">Service responsible for adding resolved packages.</param>
    /// <param name="baseDirectory">Absolute path to the Maven workspace root.</param>
    /// <param name="manifestRelativePath">Relative path to the manifest file (pom.xml) from the base directory.</param>
    /// <param name="ignorePrivateRepos">Whether to ignore private repositories.</param>
    /// <param name="resolvingModuleType">Module type (production, test, etc.) used for resolving.</param>
    Task TryResolvePartialResults(
        IDependencyResolutionService dependencyResolutionService,
        string baseDirectory,
        string manifestRelativePath,
        bool ignorePrivateRepos = false,
        ResolvingModuleType resolvingModuleType = ResolvingModuleType.ProductionModule);
}
