/*
 * Merges a second resolution result for the same manifest into the first one, changing and
 * returning the first. Dependencies of the earlier result are indexed by a hash built from name,
 * version, flags, module type, additional data, children and target frameworks. Each incoming
 * dependency with no matching hash is appended to the earlier result. A match is dropped, and any
 * child reference to its node ID in either list is repointed to the existing dependency's ID, so
 * parents still link to a node that remains in the merged list.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.DependenciesResolution;

public sealed class ResolutionResultsMergeService : IResolutionResultsMergeService
{
    private readonly IExtendedLogger _logger;
    
    public ResolutionResultsMergeService(IExtendedLogger logger)
    {
        _logger = logger;
    }
    
    public DependencyResolutionResult MergeDependencyResolution(
        DependencyResolutionResult previousResult,
        DependencyResolutionResult resultsToAppend)
    {
        // Built once from the earlier result, so dependencies appended during this loop are not
        // matched against later incoming ones.
        var previousDependencies = GetDictionaryHashcodeDependency(previousResult.GetDependencies());

        foreach (var resolvedDependency in resultsToAppend.Dependencies)
        {
            var key = GetHashCodeDependency(resolvedDependency);

            if (!previousDependencies.TryGetValue(key, out var existingDependency))
            {
                previousResult.Dependencies.Add(resolvedDependency);
                continue;
            }
            
            var nodeIdToReplace = resolvedDependency.Id.NodeId;
            var idReplacement = existingDependency.Id;
            // Both lists are rewritten, because incoming parents that were appended earlier in the
            // loop may still reference the dropped node.
            UnifyDuplicatedIds(previousResult.Dependencies, idReplacement, nodeIdToReplace);
            UnifyDuplicatedIds(resultsToAppend.Dependencies, idReplacement, nodeIdToReplace);
        }
        return previousResult;
    }
    
    private Dictionary<int, ResolvedDependency> GetDictionaryHashcodeDependency(IEnumerable<ResolvedDependency> dependencies)
    {
        var dependencyDictionary = new Dictionary<int, ResolvedDependency>();

        foreach (var resolvedDependency in dependencies)
        {
            try
            {
                // Dictionary.Add throws on a repeated key; the exception is logged and the first
                // dependency with that hash is kept.
                dependencyDictionary.Add(GetHashCodeDependency(resolvedDependency), resolvedDependency);
            }
            catch (Exception e)
            {
                _logger.Warning($"Dependency {resolvedDependency.Id.Name} can't be added to Dictionary.", e);
            }
        }

        return dependencyDictionary;
    }
    
    private static int GetHashCodeDependency(ResolvedDependency dependency)
    {
        // HashCode is seeded per process, so these keys only match within a single run.
        var hash = new HashCode();
        hash.Add(dependency.Id.Name);
        hash.Add(dependency.Id.Version);
        hash.Add(dependency.IsDirect);
        hash.Add(dependency.IsDevelopment);
        hash.Add(dependency.IsPluginDependency);
        hash.Add(dependency.IsTestDependency);
        hash.Add(dependency.ResolvingModuleType);
        hash.Add(dependency.AdditionalData);

        // Children add only their name and version, in list order, so the same children in a
        // different order give a different key.
        foreach (var dependencyChild in dependency.GetChildren())
        {
            hash.Add(dependencyChild.Name);
            hash.Add(dependencyChild.Version);
        }

        foreach (var targetFramework in dependency.TargetFrameworks)
        {
            hash.Add(targetFramework);
        }

        return hash.ToHashCode();
    }
    
    private static void UnifyDuplicatedIds(
        List<ResolvedDependencyV1> dependencies, 
        ResolvedDependencyId idReplacement,
        Guid nodeIdToReplace)
    {
        foreach (var resolvedDependency in dependencies)
        {
            // FindIndex replaces only the first child with that node ID in each dependency.
            var indexOfId = resolvedDependency.Children.FindIndex(x => x.NodeId == nodeIdToReplace);
            if (indexOfId != -1)
            {
                resolvedDependency.Children[indexOfId] = idReplacement;
            }
        }
    }
}
