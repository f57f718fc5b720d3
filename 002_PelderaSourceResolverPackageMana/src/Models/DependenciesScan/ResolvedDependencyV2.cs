/*
 * The dependency shape a resolver builds and hands to the node manager: the constructor fills
 * every base flag from its parameters and keeps children in a list of its own. CloneDependency
 * gives a copy under another node id with its own children list, so later edits to one never reach
 * the other. GetHashCodeIgnoringNodeId hashes name, version, every flag, the additional data and
 * each target framework, but leaves out node id and children.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

/// <summary>
/// A dependency as a resolver builds it, naming its children by name and version only.
/// </summary>
public sealed class ResolvedDependencyV2 : ResolvedDependency
{
    public ResolvedDependencyV2(Guid nodeId, string name, string? version, bool isDirect, bool isDevelopment,
        ResolvingModuleType resolvingModuleType, bool isPluginDependency = false, bool isTestDependency = false,
        ResolvedDependencyAdditionalData? additionalData = null, IEnumerable<string>? targetFrameworks = null,
        bool isProvided = false, bool potentialPrivate = false, IEnumerable<ChildDependencyId>? children = null)
    {
        Id = new ResolvedDependencyId(nodeId, name, version);
        IsDirect = isDirect;
        IsDevelopment = isDevelopment;
        ResolvingModuleType = resolvingModuleType;
        IsPluginDependency = isPluginDependency;
        IsTestDependency = isTestDependency;
        AdditionalData = additionalData;
        TargetFrameworks = targetFrameworks ?? [];
        IsProvidedDependency = isProvided;
        PotentialPrivate = potentialPrivate;
        // ToList copies the caller's sequence, so later changes to that sequence are not seen
        // here.
        Children = children?.ToList() ?? [];
    }

    private ResolvedDependencyV2(ResolvedDependencyV2 other, Guid nodeId) : base(other, nodeId)
    {
        // The spread copies the children, so clone and original can gain children independently.
        Children = [.. other.Children];
    }

    public List<ChildDependencyId> Children { get; }

    public override IEnumerable<ChildDependencyId> GetChildren() => Children;

    public ResolvedDependencyV2 CloneDependency(Guid nodeId) => new(this, nodeId);

    /// <summary>
    /// Equal for the same package with the same flags, whatever its node id and children.
    /// </summary>
    public int GetHashCodeIgnoringNodeId()
    {
        var hash = new HashCode();
        hash.Add(Id.Name);
        hash.Add(Id.Version);
        hash.Add(IsDirect);
        hash.Add(IsDevelopment);
        hash.Add(IsPluginDependency);
        hash.Add(IsTestDependency);
        hash.Add(IsProvidedDependency);
        hash.Add(PotentialPrivate);
        hash.Add(ResolvingModuleType);
        hash.Add(AdditionalData);
        // Frameworks are hashed in sequence order, so the same frameworks listed in another order
        // usually hash differently.
        foreach (var targetFramework in TargetFrameworks)
            hash.Add(targetFramework);
        return hash.ToHashCode();
    }
}
