namespace Peldera.SourceResolver.PackageManagersDomain.Models.PackageJson;

/// <summary>
/// The parts of a package.json that are read; Workspaces is an array or an object.
/// </summary>
public sealed class PackageJsonDto
{
    public object? Workspaces { get; set; }
}
