/*
 * Enumerates kinds of Maven resolution failure, numbered 0 to 4, with UnknownError set apart at
 * 100.
 */
namespace Peldera.SourceResolver.Maven.MavenApi;

internal enum ResolutionFailureCode
{
    TransferCorrupted = 0,
    TransferFailed = 1,
    ArtifactDescriptionInvalid = 2,
    ArtifactDescriptionMissing = 3,
    RepositoryNotAccessible = 4,
    UnknownError = 100
}
