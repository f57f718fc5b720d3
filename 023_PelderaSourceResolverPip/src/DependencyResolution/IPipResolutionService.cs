/*
 * Contract for resolving one pip manifest, where results, status and messages are written into the
 * given dependencyResolutionService.
 */
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Pip.CommandExecution;

namespace Peldera.SourceResolver.Pip.DependencyResolution;

internal interface IPipResolutionService
{
    Task ResolveDependencies(IDependencyResolutionService dependencyResolutionService,
        IPipCommandExecutor commandExecutor, string baseDirectory, string manifestFilePath);
}
