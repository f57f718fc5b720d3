/*
 * Names a child package by name and version only, without a node id.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public sealed record ChildDependencyId(string Name, string Version);
