using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

/// <summary>
/// Picks a package manager's manifests among the scanned files and the options to resolve each.
/// </summary>
public interface IResolveOptionsAnalyzer
{
    bool IsQuickAnalyzer { get; }

    Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory);
}
