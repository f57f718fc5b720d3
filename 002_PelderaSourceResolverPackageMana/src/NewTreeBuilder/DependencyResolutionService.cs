using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

/// <summary>
/// Keeps the packages in the node manager's graph, where equivalent packages share one node, and
/// turns that graph into the result's dependencies, each listing its children's ids.
/// </summary>
public sealed class DependencyResolutionService : IDependencyResolutionService
{
    private readonly IDependencyNodeManager _dependencyNodeManager;
    private string _packageManagerFile;
    private ResolvingModuleType _resolvingModuleType;
    private DependencyResolverStatus _dependencyResolverStatus;
    private string _message;

    public DependencyResolutionService(IDependencyNodeManager dependencyNodeManager)
    {
        _dependencyNodeManager = dependencyNodeManager;
    }

    public void ResetDependencyResolution()
    {
        _dependencyNodeManager.CleanData();
        _packageManagerFile = null;
        _resolvingModuleType = default;
        _dependencyResolverStatus = default;
        _message = null;
    }

    public void SetPackageManagerFile(string packageManagerFile) => _packageManagerFile = packageManagerFile;

    public void SetResolvingModuleType(ResolvingModuleType resolvingModuleType) => _resolvingModuleType = resolvingModuleType;

    public void SetDependencyResolverStatus(DependencyResolverStatus dependencyResolverStatus) =>
        _dependencyResolverStatus = dependencyResolverStatus;

    public void SetMessage(string message) => _message = message;

    public Guid AddDependency(ResolvedDependencyV2 dependency) => _dependencyNodeManager.AddNode(dependency);

    public void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency) =>
        _dependencyNodeManager.AddChildDependency(parentDependency, childDependency);

    public void MarkDependenciesAsDirect(Func<ResolvedDependency, bool> isDirectDependency) =>
        _dependencyNodeManager.MarkDependenciesAsDirect(isDirectDependency);

    /// <summary>
    /// Packages that could not be resolved, such as ones from a private registry, are listed as
    /// direct packages marked potentially private.
    /// </summary>
    public void AddPotentialPrivatePackage(IEnumerable<Package> packages)
    {
        foreach (var package in packages)
        {
            _dependencyNodeManager.AddNode(new ResolvedDependencyV2(Guid.NewGuid(), package.Name, package.Version, true,
                false, _resolvingModuleType, potentialPrivate: true));
        }
    }

    public DependencyResolutionResult EndDependencyResolution()
    {
        var nodes = _dependencyNodeManager.GetClonedDependencies();
        // A child whose node was dropped when re-keyed on a hash collision has no id to point at.
        var dependencies = nodes.Values.Select(node => new ResolvedDependencyV1(node.ResolvedDependency,
            node.Children.Where(nodes.ContainsKey).Select(childId => nodes[childId].ResolvedDependency.Id).ToList()));

        return new DependencyResolutionResult(dependencies)
        {
            PackageManagerFile = _packageManagerFile,
            ResolvingModuleType = _resolvingModuleType,
            DependencyResolverStatus = _dependencyResolverStatus,
            Message = _message
        };
    }
}
