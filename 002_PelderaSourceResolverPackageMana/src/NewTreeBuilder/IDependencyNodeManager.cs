/*
 * Contract for the graph DependencyResolutionService builds on, registered per dependency so each
 * resolution gets its own. GetClonedDependencies returns nodes keyed by node id, which the service
 * uses to look up each child's id.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

public interface IDependencyNodeManager
{
    void CleanData();
    Guid AddNode(ResolvedDependencyV2 dependency);
    void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency);
    bool ContainEquivalentOfDependency(ResolvedDependencyV2 dependency);
    bool ContainsDependency(string packageName, bool isDirect, bool isDev);
    bool ContainsAnyDirectDependency();
    bool ContainsAnyDependency();
    IDictionary<Guid, DependencyNode> GetClonedDependencies();
    void MarkDependenciesAsDirect(Func<ResolvedDependency, bool> isDirectDependency);
    void MarkDependencyAsNonDev(string name, string version);
}
