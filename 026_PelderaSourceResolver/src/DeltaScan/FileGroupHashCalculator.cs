using System.Security.Cryptography;
using System.Text;
using DormeVia.FileHashing.Extensions;
using Peldera.SourceResolver.Infrastructure.DeltaScan;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Interfaces.DeltaScan;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.DeltaScan;

/// <summary>
/// Calculates inputs hash for a group of files.
/// Different hash calculation can be based on different metadata,
/// but it is important that it is deterministic and the same for the same input on different runs.
/// </summary>
public sealed class FileGroupHashCalculator : IFileGroupHashCalculator
{
    /// <summary>
    /// Groups with no files get no result, so a package manager without files never gets a hash.
    /// </summary>
    public IEnumerable<PackageManagerFileGroupResult> CalculatePackageManagerFileGroupHash(
        IDictionary<string, PackageManagerFileGroup> packageManagerFileGroups, bool ffDeltaScanEnable, int ffDeltaScanTtl)
    {
        var results = new List<PackageManagerFileGroupResult>();
        foreach (var (packageManager, packageManagerFileGroup) in packageManagerFileGroups)
        {
            if (packageManagerFileGroup.Files.Count == 0) continue;
            // Package manager, flag and TTL are all part of the hash, so changing any of them
            // sends the group to a new reference scan.
            var fileGroupHash = CalculateFileMetadataHash(packageManager, packageManagerFileGroup.Files, ffDeltaScanEnable, ffDeltaScanTtl);
            var fileGroupResult = new PackageManagerFileGroupResult(packageManager, fileGroupHash, packageManagerFileGroup.FixedPackagesVersions);
            results.Add(fileGroupResult);
        }

        return results;
    }
    
    /// <summary>
    /// Files are ordered by path and fingerprints by type, so the same inputs give the same hash
    /// whatever order they arrive in.
    /// </summary>
    private static string CalculateFileMetadataHash(
        string packageManager, IReadOnlyCollection<FileMetadata> fileMetadatas, bool ffDeltaScanEnable, int ffDeltaScanTtl)
    {
        var sourceForHash = new StringBuilder();
        sourceForHash = sourceForHash.Append(packageManager);
        // Appending a bool adds "True" or "False", so the flag state changes the text that is
        // hashed.
        sourceForHash = sourceForHash.Append(ffDeltaScanEnable);
        sourceForHash = sourceForHash.Append(ffDeltaScanTtl);
        foreach (var fileMetadata in fileMetadatas.OrderBy(p => p.RelativePath))
        {
            sourceForHash = sourceForHash.Append(fileMetadata.RelativePath);
            sourceForHash = fileMetadata.Fingerprints.OrderBy(x => x.Type)
                .Aggregate(sourceForHash, (seed, fingerprint) => seed.Append(fingerprint.Value));
        }

        // UTF-8 keeps non-ASCII characters apart, and gives ASCII text the same bytes as ASCII.
        var utf8Bytes = Encoding.UTF8.GetBytes(sourceForHash.ToString());
        return utf8Bytes.CalculateSha(HashType.Sha256);
    }
}
