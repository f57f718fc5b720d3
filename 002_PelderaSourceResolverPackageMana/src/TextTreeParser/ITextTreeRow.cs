using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

/// <summary>
/// One line of a printed dependency tree: its depth, and whether it stands for no package.
/// </summary>
public interface ITextTreeRow
{
    int Hierarchy { get; }
    bool ShouldBeIgnored { get; }
    ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect);
}
