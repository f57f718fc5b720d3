/*
 * Carries one file's relative path together with the fingerprints reported for that file.
 */
namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration.HashesClient;

public sealed class FileMetadataDto
{
    public string RelativePath { get; set; }

    public IReadOnlyCollection<FingerprintDto> Fingerprints { get; set; }
}
