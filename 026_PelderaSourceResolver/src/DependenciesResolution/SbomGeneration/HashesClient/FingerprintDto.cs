/*
 * Holds a single fingerprint as a type label paired with its string value.
 */
namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration.HashesClient;

public sealed class FingerprintDto
{
    public string Type { get; set; }

    public string Value { get; set; }
}
