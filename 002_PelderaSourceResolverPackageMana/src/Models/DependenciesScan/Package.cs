namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

/// <summary>
/// A package known by name and version only, such as one that failed to install.
/// </summary>
public sealed record Package(string Name, string Version);
