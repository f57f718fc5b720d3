using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

/// <summary>
/// Collects one manifest's resolution: reset, set the result's fields, add packages and child
/// links, then end to get the result.
/// </summary>
public interface IDependencyResolutionService
{
    void ResetDependencyResolution();
    void SetPackageManagerFile(string packageManagerFile);
    void SetResolvingModuleType(ResolvingModuleType resolvingModuleType);
    void SetDependencyResolverStatus(DependencyResolverStatus dependencyResolverStatus);
    void SetMessage(string message);
    Guid AddDependency(ResolvedDependencyV2 dependency);
    void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency);
    void MarkDependenciesAsDirect(Func<ResolvedDependency, bool> isDirectDependency);
    void AddPotentialPrivatePackage(IEnumerable<Package> packages);
    DependencyResolutionResult EndDependencyResolution();
}
