/*
 * Keeps a deduplicated dependency graph. Each node is stored under the dependency's hash code that
 * ignores NodeId, so equivalent dependencies added more than once share one node and one Guid.
 * Edges are held as sets of child Guids on the parent node. Changing IsDirect or IsDevelopment
 * alters that hash, so both marking methods re-key the node and, on a clash, fold it into the node
 * already under the new key.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

public sealed class DependencyNode
{
    public ResolvedDependencyV2 ResolvedDependency { get; }
    /// <summary>
    /// Child links hold NodeIds, not node objects, and the set keeps a repeated edge from being
    /// stored twice.
    /// </summary>
    public HashSet<Guid> Children { get; }

    public DependencyNode(ResolvedDependencyV2 resolvedDependency)
    {
        // A fresh Guid replaces whatever NodeId the input had, so callers must use the Guid
        // returned by the manager to refer to this node.
        ResolvedDependency = resolvedDependency.CloneDependency(Guid.NewGuid());
        Children = [];
    }

    private DependencyNode(DependencyNode dependencyNode)
    {
        ResolvedDependency = dependencyNode.GetResolvedDependencyClone();
        Children = dependencyNode.GetChildrenClone();
    }

    private ResolvedDependencyV2 GetResolvedDependencyClone()
    {
        // Keeping the same NodeId lets the Guids in cloned Children sets still match the keys of
        // the cloned nodes.
        return ResolvedDependency.CloneDependency(ResolvedDependency.Id.NodeId);
    }

    private HashSet<Guid> GetChildrenClone()
    {
        return new HashSet<Guid>(Children);
    }

    public DependencyNode Clone()
    {
        return new DependencyNode(this);
    }
}

public sealed class DependencyNodeManager : IDependencyNodeManager
{
    private Dictionary<int, DependencyNode> _dependencyNodes;

    public DependencyNodeManager()
    {
        _dependencyNodes = new Dictionary<int, DependencyNode>();
    }

    public void CleanData()
    {
        // Replaces the dictionary rather than clearing it; clones handed out earlier are separate
        // node objects and are not affected.
        _dependencyNodes = new Dictionary<int, DependencyNode>();
    }

    public Guid AddNode(ResolvedDependencyV2 dependency)
    {
        int hashCode = dependency.GetHashCodeIgnoringNodeId();

        // An equivalent dependency already present returns the existing node's Guid, so adding the
        // same package twice yields one node.
        return !_dependencyNodes.TryGetValue(hashCode, out DependencyNode? dependencyNode)
            ? AddNode(hashCode, dependency)
            : dependencyNode.ResolvedDependency.Id.NodeId;
    }

    private Guid AddNode(int hashCode, ResolvedDependencyV2 dependency)
    {
        DependencyNode dependencyNode = new(dependency);
        _dependencyNodes.Add(hashCode, dependencyNode);

        return dependencyNode.ResolvedDependency.Id.NodeId;
    }

    public void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency)
    {
        int parentHashCode = parentDependency.GetHashCodeIgnoringNodeId();
        int childHashCode = childDependency.GetHashCodeIgnoringNodeId();

        // If the parent was never added the call does nothing, so parents must be added before
        // their children are linked.
        if (!_dependencyNodes.TryGetValue(parentHashCode, out DependencyNode? parentDependencyNode))
            return;

        // An equivalent child already in the graph is linked rather than duplicated; otherwise it
        // is created here.
        if (_dependencyNodes.TryGetValue(childHashCode, out DependencyNode? childDependencyNode))
        {
            parentDependencyNode.Children.Add(childDependencyNode.ResolvedDependency.Id.NodeId);
            return;
        }

        Guid childDependencyId = AddNode(childHashCode, childDependency);
        parentDependencyNode.Children.Add(childDependencyId);
    }

    public bool ContainEquivalentOfDependency(ResolvedDependencyV2 dependency)
    {
        int hashCode = dependency.GetHashCodeIgnoringNodeId();

        return _dependencyNodes.ContainsKey(hashCode);
    }

    public bool ContainsDependency(string packageName, bool isDirect, bool isDev)
    {
        return _dependencyNodes.Values.Any(p =>
            p.ResolvedDependency.IsDirect == isDirect &&
            p.ResolvedDependency.IsDevelopment == isDev &&
            p.ResolvedDependency.Id.Name == packageName);
    }

    public bool ContainsAnyDirectDependency()
    {
        return _dependencyNodes.Values.Any(p => p.ResolvedDependency.IsDirect);
    }

    public bool ContainsAnyDependency()
    {
        return _dependencyNodes.Values.Any();
    }

    public IDictionary<Guid, DependencyNode> GetClonedDependencies()
    {
        Dictionary<Guid, DependencyNode> result = new();

        foreach ((int _, DependencyNode dependencyNode) in _dependencyNodes)
        {
            // Results are keyed by NodeId instead of by hash, matching the Guids held in each
            // node's Children.
            result.Add(dependencyNode.ResolvedDependency.Id.NodeId, dependencyNode.Clone());
        }

        return result;
    }

    public void MarkDependenciesAsDirect(Func<ResolvedDependency, bool> isDirectDependency)
    {
        // ToList takes a snapshot first because the loop removes and re-adds dictionary entries,
        // which would break a live enumeration.
        foreach (DependencyNode dependencyNode in _dependencyNodes.Values
                     .Where(dependencyNode => isDirectDependency(dependencyNode.ResolvedDependency)).ToList())
        {
            // The hash includes IsDirect, so the node must be re-keyed after the flag changes; if
            // the new key is already taken, the changed node is merged into the existing one.
            int currentHashCodeDependency = dependencyNode.ResolvedDependency.GetHashCodeIgnoringNodeId();
            dependencyNode.ResolvedDependency.IsDirect = true;

            int hashCodeDependency =
                dependencyNode.ResolvedDependency.GetHashCodeIgnoringNodeId();

            _dependencyNodes.Remove(currentHashCodeDependency);
            if (!_dependencyNodes.TryAdd(hashCodeDependency, dependencyNode))
                MergeNode(_dependencyNodes[hashCodeDependency], dependencyNode);
        }
    }

    public void MarkDependencyAsNonDev(string name, string version)
    {
        // Only the first matching development node is changed, and the method returns quietly when
        // none matches.
        DependencyNode? dependency = _dependencyNodes.Values.FirstOrDefault(n =>
            n.ResolvedDependency.Id.Name.Equals(name) && n.ResolvedDependency.Id.Version.Equals(version) &&
            n.ResolvedDependency.IsDevelopment);

        if (dependency is null)
            return;

        int currentHash = dependency.ResolvedDependency.GetHashCodeIgnoringNodeId();
        dependency.ResolvedDependency.IsDevelopment = false;

        int hashCode = dependency.ResolvedDependency.GetHashCodeIgnoringNodeId();

        // Same re-keying as in MarkDependenciesAsDirect, here after IsDevelopment is cleared.
        _dependencyNodes.Remove(currentHash);
        if (!_dependencyNodes.TryAdd(hashCode, dependency))
            MergeNode(_dependencyNodes[hashCode], dependency);
    }

    /// <summary>
    /// The existing node takes over the merged node's children and its parents' links.
    /// </summary>
    private void MergeNode(DependencyNode existingNode, DependencyNode mergedNode)
    {
        // Example: an existing node with children {a} merged with a node holding {b} ends with {a,
        // b}.
        existingNode.Children.UnionWith(mergedNode.Children);
        foreach (DependencyNode node in _dependencyNodes.Values)
        {
            // Every parent pointing at the merged node's Guid is redirected to the existing node,
            // so no edge refers to the node that was removed from the dictionary.
            if (node.Children.Remove(mergedNode.ResolvedDependency.Id.NodeId))
                node.Children.Add(existingNode.ResolvedDependency.Id.NodeId);
        }
    }
} 
