/*
 * Optional group and artifact ids; record value equality lets it feed the node-id-free hash.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public sealed record ResolvedDependencyAdditionalData
{
    public string GroupId { get; init; }
    public string ArtifactId { get; init; }
}
