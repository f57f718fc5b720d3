namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

/// <summary>
/// A dependency as it leaves the resolver: its children are the node ids of other dependencies
/// of the same result.
/// </summary>
public sealed class ResolvedDependencyV1 : ResolvedDependency
{
    public ResolvedDependencyV1()
    {
    }

    public ResolvedDependencyV1(ResolvedDependency dependency, List<ResolvedDependencyId> children)
        : base(dependency, dependency.Id.NodeId)
    {
        Children = children;
    }

    public List<ResolvedDependencyId> Children { get; set; } = [];

    public override IEnumerable<ChildDependencyId> GetChildren() =>
        Children.Select(child => new ChildDependencyId(child.Name, child.Version));
}
