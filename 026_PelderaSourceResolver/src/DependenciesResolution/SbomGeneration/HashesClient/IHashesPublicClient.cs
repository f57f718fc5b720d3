using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration.HashesClient;

/// <summary>
/// This client is for hashes only and passes through the public cx one auth token.  
/// </summary>
public interface IHashesPublicClient
{
    /// <summary>
    /// Looks up package information for the given binary files by their hashes.
    /// </summary>
    Task<List<MatchingResultDto>> GetPackagesInformationViaHashesApi(IReadOnlyCollection<FileMetadata> binaryFiles,
        Guid scanId);
}
