/*
 * Contract to save a resolver result under a scan id, check that scan's dependency resolution
 * results and read them back.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.ResultsManagement;

public interface IResultsManager
{
    Task SaveResults(SourceResolverResult scanResult, Guid scanId);
    Task<bool> CheckDependencyResolutionResults(Guid scanId);
    Task<IReadOnlyCollection<DependencyResolutionResult>> GetDependencyResolutionResults(Guid scanId);
}
