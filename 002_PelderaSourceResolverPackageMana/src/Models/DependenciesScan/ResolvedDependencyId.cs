/*
 * Identifies one graph node: a node id plus the package's name and version.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public sealed record ResolvedDependencyId(Guid NodeId, string Name, string Version);
