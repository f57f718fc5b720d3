namespace Peldera.SourceResolver.PackageManagersDomain.Models;

/// <summary>
/// Parsed rows of a package manager's output; partial when some rows could not be resolved.
/// </summary>
public sealed class DependencyServiceResolutionResult<T>
{
    public IReadOnlyCollection<T> Dependencies { get; init; } = [];
    public bool IsPartialResult { get; init; }
}
