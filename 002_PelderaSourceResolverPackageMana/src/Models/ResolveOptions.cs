using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.PackageManagersDomain.Models;

/// <summary>
/// How one manifest is resolved: DependencyResolver names the registered resolver; an additional
/// file takes part in the delta-scan analysis but is not resolved on its own.
/// </summary>
public class ResolveOptions
{
    public ResolveOptions(DependencyType dependencyType, string dependencyResolver, bool isAdditionalFile = false)
    {
        DependencyType = dependencyType;
        DependencyResolver = dependencyResolver;
        IsAdditionalFile = isAdditionalFile;
    }

    public DependencyType DependencyType { get; }
    public string DependencyResolver { get; }
    public bool IsAdditionalFile { get; }
    public ExecutionEnvironment? ExecutionEnvironment { get; set; }
}
