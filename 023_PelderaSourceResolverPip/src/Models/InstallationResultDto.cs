using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Pip.Models;

/// <summary>
/// What an install strategy achieved; PotentialPrivate lists the requirements it could not install.
/// </summary>
internal sealed class InstallationResultDto
{
    public InstallationResultDto() : this(false, new List<Package>())
    {
    }

    public InstallationResultDto(bool isPartialResult, List<Package> potentialPrivate)
    {
        IsPartialResult = isPartialResult;
        PotentialPrivate = potentialPrivate;
    }

    public bool IsSuccess { get; set; }
    public PackageManagerException? Exception { get; set; }
    public bool IsPartialResult { get; }
    public List<Package> PotentialPrivate { get; }
}
