/*
 * What one package manager returns: its per-manifest results, which may be null, and the
 * HadNothingToDo flag, false unless passed.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.Models;

public sealed class PackageManagerResolutionResults
{
    public PackageManagerResolutionResults(IEnumerable<DependencyResolutionResult>? dependencyResolutionResult, bool hadNothingToDo = false)
    {
        DependencyResolutionResult = dependencyResolutionResult;
        HadNothingToDo = hadNothingToDo;
    }

    public IEnumerable<DependencyResolutionResult>? DependencyResolutionResult { get; }
    public bool HadNothingToDo { get; }
}
