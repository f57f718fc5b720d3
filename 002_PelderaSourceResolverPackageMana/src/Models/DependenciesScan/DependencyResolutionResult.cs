/*
 * Mutable result for one manifest; both constructors leave Dependencies non-null, copying any
 * given sequence into a new list.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

/// <summary>
/// What resolving one manifest gave: its status and module type, and the packages found.
/// </summary>
public sealed class DependencyResolutionResult
{
    public DependencyResolutionResult() : this(null)
    {
    }

    public DependencyResolutionResult(IEnumerable<ResolvedDependencyV1>? dependencies)
    {
        Dependencies = dependencies?.ToList() ?? [];
    }

    public string PackageManagerFile { get; set; }
    public DependencyResolverStatus DependencyResolverStatus { get; set; }
    public ResolvingModuleType ResolvingModuleType { get; set; }
    public string Message { get; set; }
    public List<ResolvedDependencyV1> Dependencies { get; set; }

    /// <summary>
    /// Returns the same list, typed as the base class.
    /// </summary>
    public IEnumerable<ResolvedDependency> GetDependencies() => Dependencies;

    public int GetDependenciesCount() => Dependencies.Count;

    /// <summary>
    /// The lambda adapts the caller's Func to List.RemoveAll's Predicate; each entry is seen as a
    /// ResolvedDependency.
    /// </summary>
    public void RemoveAllDependencies(Func<ResolvedDependency, bool> predicate) => Dependencies.RemoveAll(d => predicate(d));

    public void RemoveAllDependencies() => Dependencies.Clear();

    /// <summary>
    /// Wraps this one result in a single-element array.
    /// </summary>
    public DependencyResolutionResult[] ToArray() => [this];
}
