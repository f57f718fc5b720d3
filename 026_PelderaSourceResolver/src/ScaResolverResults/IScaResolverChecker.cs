/*
 * Checks whether the project at projectPath comes from ScaResolver, returning a
 * SourceResolverResult asynchronously.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.ScaResolverResults;

public interface IScaResolverChecker
{
    Task<SourceResolverResult> CheckIfItComesFromScaResolver(string projectPath);
}
