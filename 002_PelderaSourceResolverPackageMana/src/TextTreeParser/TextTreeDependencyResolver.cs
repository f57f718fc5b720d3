/*
 * Builds the dependency graph from rows of an indented text tree, taking each row's Hierarchy
 * value as its depth. Rows are walked bottom-up, so in a tree printed parent-first each row's
 * descendants come before it; rows at the smallest depth count as direct. Pending rows are saved
 * per depth until a shallower row arrives, takes the deepest saved level as its children and
 * registers them through the service. Ignored rows add nothing themselves but hand their children
 * to their own parent, or mark them direct at top level.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

/// <summary>
/// This class uses a <see cref="Stack{T}"/> and a <see cref="Dictionary{TKey,TValue}"/> collection
/// of <see cref="ISet{T}">dependencies</see>
/// this way we can add to the children of a hierarchy level
/// when adding dependencies to the tree
/// </summary>
public static class TextTreeDependencyResolver<TIn> where TIn : ITextTreeRow
{
    public static void ResolveTreeDependencies(
        IEnumerable<TIn> resolvedDependencies,
        IDependencyResolutionService dependencyResolutionService)
    {
        // Example: rows A(0), B(1), C(2), D(1) are processed as D, C, B, A, so C becomes B's
        // child, then B and D become A's children.
        resolvedDependencies = resolvedDependencies.Reverse();

        BuildDependencies(dependencyResolutionService, new Queue<TIn>(resolvedDependencies));
    }

    private static void BuildDependencies(
        IDependencyResolutionService dependencyResolutionService,
        Queue<TIn> flatDependencies)
    {
        var savedHierarchies = new Stack<int>();
        var childrenForHierarchy = new Dictionary<int, ISet<ResolvedDependencyV2>>();

        if (flatDependencies.Count is 0)
            return;

        // The empty check above is needed because Min throws on an empty sequence.
        int minHierarchy = flatDependencies.Select(x => x.Hierarchy).Min();

        while (flatDependencies.Count > 0)
        {
            TIn currentTreeRow = flatDependencies.Dequeue();
            int currentHierarchy = currentTreeRow.Hierarchy;
            bool isDirect = currentHierarchy == minHierarchy;

            if (currentTreeRow.ShouldBeIgnored)
            {
                PromoteChildren(isDirect, currentHierarchy, savedHierarchies, dependencyResolutionService,
                    childrenForHierarchy);

                continue;
            }

            ResolvedDependencyV2 currentResolvedDependency =
                currentTreeRow.ToResolvedDependencyV2(isDirect);

            if (HasChildren(currentHierarchy, savedHierarchies))
                AddChildren(savedHierarchies, currentResolvedDependency,
                    dependencyResolutionService, childrenForHierarchy);
            else
            {
                Guid dependencyId = dependencyResolutionService.AddDependency(currentResolvedDependency);

                // For a leaf row the Id is swapped for the Guid the service returns, so later
                // parents and the direct-marking predicate refer to the stored node.
                currentResolvedDependency.Id = new ResolvedDependencyId(dependencyId,
                    currentResolvedDependency.Id.Name, currentResolvedDependency.Id.Version);
            }

            // Direct rows have no parent above them, so they are never saved as pending children.
            if (isDirect)
                continue;

            StoreDependenciesByHierarchy(currentHierarchy, savedHierarchies,
                childrenForHierarchy, new HashSet<ResolvedDependencyV2> { currentResolvedDependency });
        }
    }

    private static bool HasChildren(
        int currentHierarchy,
        Stack<int> savedHierarchies)
    {
        // A row has children only when the most recently saved depth is deeper than the row
        // itself.
        return savedHierarchies.Count != 0 && savedHierarchies.Peek() > currentHierarchy;
    }

    private static ISet<ResolvedDependencyV2> GetChildren(
        int hierarchyKey,
        IDictionary<int, ISet<ResolvedDependencyV2>> childrenForHierarchy)
    {
        // Returns an empty set for a depth with nothing saved, so callers can loop without a null
        // check.
        return !childrenForHierarchy.TryGetValue(hierarchyKey, out ISet<ResolvedDependencyV2>? children)
            ? new HashSet<ResolvedDependencyV2>()
            : children;
    }

    private static void AddChildren(
        Stack<int> savedHierarchies,
        ResolvedDependencyV2 currentResolvedDependency,
        IDependencyResolutionService dependencyResolutionService,
        IDictionary<int, ISet<ResolvedDependencyV2>> childrenForHierarchy)
    {
        int parentHierarchy = savedHierarchies.Pop();
        ISet<ResolvedDependencyV2> children = GetChildren(parentHierarchy, childrenForHierarchy);

        foreach (ResolvedDependencyV2 child in children)
        {
            // Children are written onto the dependency before AddDependency, so the value passed
            // to the service already carries them.
            currentResolvedDependency.Children.Add(new ChildDependencyId(child.Id.Name, child.Id.Version));
        }

        Guid dependencyId = dependencyResolutionService.AddDependency(currentResolvedDependency);

        currentResolvedDependency.Id = new ResolvedDependencyId(dependencyId, currentResolvedDependency.Id.Name,
            currentResolvedDependency.Id.Version);

        foreach (ResolvedDependencyV2 child in children)
        {
            dependencyResolutionService.AddChildDependency(currentResolvedDependency, child);
        }

        // The consumed depth is dropped so a later row at that depth starts a new set.
        childrenForHierarchy.Remove(parentHierarchy);
    }

    private static void PromoteChildren(
        bool isDirect,
        int currentHierarchy,
        Stack<int> savedHierarchies,
        IDependencyResolutionService dependencyResolutionService,
        IDictionary<int, ISet<ResolvedDependencyV2>> childrenForKey)
    {
        if (!HasChildren(currentHierarchy, savedHierarchies))
            return;

        int previousHierarchy = savedHierarchies.Pop();
        ISet<ResolvedDependencyV2> children = GetChildren(@previousHierarchy, childrenForKey);

        if (isDirect)
        {
            // A top-level ignored row leaves its children where they are and flags them direct,
            // matched by the NodeId assigned when each was added.
            dependencyResolutionService.MarkDependenciesAsDirect(resolvedDependency =>
                children.FirstOrDefault(p => p.Id.NodeId == resolvedDependency.Id.NodeId) != null);
        }
        else
        {
            // Otherwise the children move up to the ignored row's depth and wait there for that
            // row's parent.
            StoreDependenciesByHierarchy(currentHierarchy, savedHierarchies, childrenForKey, children);
        }

        childrenForKey.Remove(previousHierarchy);
    }

    private static void StoreDependenciesByHierarchy(
        int currentHierarchy,
        Stack<int> savedHierarchies,
        IDictionary<int, ISet<ResolvedDependencyV2>> childrenForHierarchy,
        ISet<ResolvedDependencyV2> currentDependencies)
    {
        // A depth is pushed on the stack only when its set is first created, so the stack and the
        // dictionary hold the same depths, and a second row at a known depth just joins its set.
        if (childrenForHierarchy.TryGetValue(currentHierarchy, out ISet<ResolvedDependencyV2>? ancestorDependencies))
            ancestorDependencies.UnionWith(currentDependencies);
        else
        {
            savedHierarchies.Push(currentHierarchy);
            childrenForHierarchy.Add(currentHierarchy, currentDependencies);
        }
    }
}
