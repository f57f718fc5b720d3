using Newtonsoft.Json;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FingerprintsParser;

/// <summary>
/// One file of the signature file: its path, size and signatures.
/// </summary>
public sealed class FingerprintObject
{
    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("size")]
    public long Size { get; set; }

    [JsonProperty("signatures")]
    public IReadOnlyCollection<Signature> Signatures { get; set; } = [];

    /// <summary>
    /// Signatures of a type the resolver does not know are left out, with a warning.
    /// </summary>
    public FileMetadata MapToFileMetadata(IExtendedLogger logger)
    {
        var fingerprints = new List<Fingerprint>();
        foreach (var signature in Signatures ?? [])
        {
            if (Enum.TryParse<FingerprintType>(signature.Type, true, out var type))
                fingerprints.Add(new Fingerprint { Type = type, Value = signature.Value });
            else
                logger.Warning($"Unknown signature type {signature.Type} for {Path}");
        }

        return new FileMetadata { RelativePath = Path, Size = Size, IsFingerprint = true, Fingerprints = fingerprints };
    }
}
