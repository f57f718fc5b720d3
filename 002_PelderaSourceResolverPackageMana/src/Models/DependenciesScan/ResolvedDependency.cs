/*
 * Base for the two dependency shapes: the flags live here, and each subclass supplies its children
 * through GetChildren. The copy constructor carries every flag across but builds Id with a record
 * with-expression, so name and version stay and only the node id changes.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

/// <summary>
/// One package found for a manifest, with the flags the results are filtered and counted by.
/// </summary>
public abstract class ResolvedDependency
{
    protected ResolvedDependency()
    {
    }

    protected ResolvedDependency(ResolvedDependency other, Guid nodeId)
    {
        Id = other.Id with { NodeId = nodeId };
        IsDirect = other.IsDirect;
        IsDevelopment = other.IsDevelopment;
        IsPluginDependency = other.IsPluginDependency;
        IsTestDependency = other.IsTestDependency;
        IsProvidedDependency = other.IsProvidedDependency;
        PotentialPrivate = other.PotentialPrivate;
        ResolvingModuleType = other.ResolvingModuleType;
        // AdditionalData and TargetFrameworks are reference assignments, so the copy shares those
        // objects with the source.
        AdditionalData = other.AdditionalData;
        TargetFrameworks = other.TargetFrameworks;
    }

    public ResolvedDependencyId Id { get; set; }
    public bool IsDirect { get; set; }
    public bool IsDevelopment { get; set; }
    public bool IsPluginDependency { get; set; }
    public bool IsTestDependency { get; set; }
    public bool IsProvidedDependency { get; set; }
    public bool PotentialPrivate { get; set; }
    public ResolvingModuleType ResolvingModuleType { get; set; }
    public ResolvedDependencyAdditionalData? AdditionalData { get; set; }
    /// <summary>
    /// Defaults to empty, so an instance made by the parameterless constructor never yields null
    /// frameworks.
    /// </summary>
    public IEnumerable<string> TargetFrameworks { get; set; } = [];

    public abstract IEnumerable<ChildDependencyId> GetChildren();
}
