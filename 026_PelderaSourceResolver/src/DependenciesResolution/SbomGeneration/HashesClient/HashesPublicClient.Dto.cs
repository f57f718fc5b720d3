/*
 * Data shapes for the hash matching response: each result holds matched packages with their files
 * and a certainty, plus dependency pairs of a key and a string list.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration.HashesClient;

public sealed class MatchingResultDto
{
    public List<PackageFingerprintsMatchDto> PackageMatches { get; init; } = [];
    public required List<KeyValuePair<string, List<string>>> Dependencies { get; init; }
}

public sealed class PackageFingerprintsMatchDto
{
    public string? PackageId { get; set; }
    public IReadOnlyCollection<FileMetadataDto> FilesMetadata { get; init; } = new List<FileMetadataDto>();

    public double Certainty { get; set; }
}
