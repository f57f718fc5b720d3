using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

public static class DependencyResolutionResultExtensions
{
    /// <summary>
    /// The result's dependency tree: each package with the node ids of its children.
    /// </summary>
    public static IEnumerable<DependencyDto> Map(this DependencyResolutionResult result) =>
        result.Dependencies.Select(d => new DependencyDto(d.Id.NodeId, d.Id.Name, d.Id.Version,
            d.Children.Select(child => child.NodeId).ToList()));
}
