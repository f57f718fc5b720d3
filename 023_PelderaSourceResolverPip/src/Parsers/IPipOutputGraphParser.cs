using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Pip.Parsers;

internal interface IPipOutputGraphParser
{
    /// <summary>
    /// Adds the packages of the dependency graph output, starting from the direct ones, to the service.
    /// </summary>
    void Parse(IDependencyResolutionService dependencyResolutionService, ISet<string> directDependencies,
        IEnumerable<Package>? potentialPrivate, string output);
}
