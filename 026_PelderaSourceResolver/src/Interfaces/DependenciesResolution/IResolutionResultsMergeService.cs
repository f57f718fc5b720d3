/*
 * Combines two dependency resolution results into one, with the second appended to the first.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Interfaces.DependenciesResolution;

public interface IResolutionResultsMergeService
{
    DependencyResolutionResult MergeDependencyResolution(DependencyResolutionResult previous, DependencyResolutionResult toAppend);
}
