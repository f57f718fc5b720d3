/*
 * Decorates another IScanResultsProvider. Evidence is stored through the inner provider after
 * private names are replaced by hashes, and copying between scans is passed on unchanged. The
 * feature flag is read on every store call, so a change applies to the next store.
 */
using System.Text;
using DormeVia.FileHashing.Extensions;
using Newtonsoft.Json;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.ScanResults.Exceptions;

namespace Peldera.SourceResolver.ScanResults;

/// <summary>
/// With the ScaObfuscationEnabled flag on, the evidence of potentially private packages carries the
/// SHA-256 of their names instead of the names; the scan result itself is left as it is.
/// </summary>
public sealed class ScanResultsObfuscator(IScanResultsProvider scanResultsProvider, IFeatureFlagsProvider featureFlagsProvider) : IScanResultsProvider
{
    public Task StoreEvidencesAsync(Guid scanId, SourceResolverResult scanResult) =>
        scanResultsProvider.StoreEvidencesAsync(scanId, Obfuscate(scanResult));

    public Task StoreEvidencesDeltaScanAsync(Guid scanId, SourceResolverResult scanResult) =>
        scanResultsProvider.StoreEvidencesDeltaScanAsync(scanId, Obfuscate(scanResult));

    public Task CopyScanEvidencesDeltaScanAsync(Guid sourceScanId, Guid targetScanId) =>
        scanResultsProvider.CopyScanEvidencesDeltaScanAsync(sourceScanId, targetScanId);

    private SourceResolverResult Obfuscate(SourceResolverResult scanResult)
    {
        if (!featureFlagsProvider.GetFeatureFlags().ScaObfuscationEnabled)
        {
            return scanResult;
        }

        try
        {
            var copy = JsonConvert.DeserializeObject<SourceResolverResult>(JsonConvert.SerializeObject(scanResult));
            foreach (var result in copy.DependencyResolutionResults)
            {
                // The set is built per resolution result. A name flagged potentially private there
                // is hashed everywhere it appears in that result, as an id or as a child, even on
                // a dependency not itself flagged, but not in other results. Matching is exact and
                // case-sensitive.
                var privateNames = result.Dependencies.Where(d => d.PotentialPrivate).Select(d => d.Id.Name).ToHashSet();
                foreach (var dependency in result.Dependencies)
                {
                    dependency.Id = Hide(dependency.Id, privateNames);
                    dependency.Children = dependency.Children.Select(child => Hide(child, privateNames)).ToList();
                }
            }

            return copy;
        }
        catch (Exception e)
        {
            throw new ObfuscationException("Failed to obfuscate the scan results", e);
        }
    }

    /// <summary>
    /// Only the name changes; the other parts of the id stay as they are.
    /// </summary>
    private static ResolvedDependencyId Hide(ResolvedDependencyId id, HashSet<string> privateNames) =>
        privateNames.Contains(id.Name) ? id with { Name = Encoding.UTF8.GetBytes(id.Name).CalculateSha(HashType.Sha256) } : id;
}
