/*
 * Decides whether a scan can reuse an earlier scan's results instead of resolving everything
 * again. The input files are split into package-manager groups and each group is hashed. Each
 * group hash gives a per-group cache key. All group hashes, plus the project settings and a
 * feature flag value, are hashed again into one scan hash with its own scan-level key. Cloud runs
 * look both kinds of key up in the distributed cache, and on-prem BrimeDor runs ask the delta scan
 * resolver service. Cloud BrimeDor hits are dropped when the reference results file is missing
 * from storage. The outcome is a DeltaScanInfo holding the scan-level details plus one entry per
 * package manager.
 */
using Peldera.Distributed.Cache;
using Peldera.FeatureFlags.Entities;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.DeltaScan;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Interfaces.DeltaScan;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.ResultsManagement;
using DormeVia.FileHashing.Extensions;
using System.Text;

namespace Peldera.SourceResolver.DeltaScan;

public sealed class DeltaScanAnalyzer : IDeltaScanAnalyzer
{
    private readonly IExtendedLogger _logger;
    private readonly IPackageManagerFileGroupManager _packageManagerFileGroupManager;
    private readonly IFileGroupHashCalculator _fileGroupHashCalculator;
    private readonly IDistributedCacheProvider _cacheProvider;
    private readonly ISourceResolverConfiguration _sourceResolverConfiguration;
    /// <summary>
    /// Taken once from the provider in the constructor; every flag read in this class goes through
    /// this object.
    /// </summary>
    private readonly IFeatureFlags _featureFlags;
    private readonly IResultsManager _resultsManager;
    private readonly IDeltaScanResolverPublicClient _deltaScanResolverPublicClient;

    public DeltaScanAnalyzer(IExtendedLogger logger,
        IFeatureFlagsProvider featureFlagsProvider,
        IPackageManagerFileGroupManager packageManagerFileGroupManager,
        IFileGroupHashCalculator fileGroupHashCalculator,
        IDistributedCacheProvider cacheProvider,
        ISourceResolverConfiguration sourceResolverConfiguration,
        IResultsManager resultsManager, 
        IDeltaScanResolverPublicClient deltaScanResolverPublicClient)
    {
        _logger = logger;
        _packageManagerFileGroupManager = packageManagerFileGroupManager;
        _fileGroupHashCalculator = fileGroupHashCalculator;
        _cacheProvider = cacheProvider;
        _sourceResolverConfiguration = sourceResolverConfiguration;
        _resultsManager = resultsManager;
        _deltaScanResolverPublicClient = deltaScanResolverPublicClient;
        _featureFlags = featureFlagsProvider.GetFeatureFlags();
    }

    /// <summary>
    /// True for every cloud run, BrimeDor or not, and it alone gates the cache lookups; the storage
    /// check needs IsCloudScanBrimeDor and the on-prem path needs IsOnPremScanBrimeDor.
    /// </summary>
    private bool IsCloudScanBrimeDorOrSca => _sourceResolverConfiguration.IsCloud;
    private bool IsCloudScanBrimeDor => _sourceResolverConfiguration.IsCloud && _sourceResolverConfiguration.IsBrimeDor;
    private bool IsOnPremScanBrimeDor => !_sourceResolverConfiguration.IsCloud && _sourceResolverConfiguration.IsBrimeDor;

    /// <summary>
    /// Order of work: build the file groups, hash each group, look up per-group references, build
    /// the scan hash from the sorted group hashes, look up the scan-level reference, then for cloud
    /// BrimeDor confirm the reference results still exist. Nothing is written to the cache here:
    /// every ReferenceScanIdStored is false and the only cache writes are key removals.
    /// </summary>
    public async Task<DeltaScanInfo> GetDeltaScanInfo(IScanArguments scanArguments,
        IReadOnlyCollection<FileMetadata> filesMetadata,
        IReadOnlyCollection<ManifestResolvingConfiguration> manifestsConfiguration,
        List<string> configurationFiles,
        IReadOnlyCollection<FileMetadata> configurationFilesMetadata)
    {
        // Resolved before hashing because the TTL and the enable flag are handed to the hash
        // calculator and are also copied into the returned info.
        var deltaScanTtl = GetDeltaScanTtl();
        var deltaScanEnable = _featureFlags.DeltaScanEnabled;
        // Starts true and is cleared by any group that reports unfixed versions, so a scan with no
        // groups counts as fixed.
        var scanFixedPackagesVersions = true;

        var filesGroupedByPackageManager = _packageManagerFileGroupManager.GenerateFileGroups(filesMetadata,
            manifestsConfiguration,
            configurationFiles,
            configurationFilesMetadata);

        var filesGroupedByPackageManagerHashes = _fileGroupHashCalculator
            .CalculatePackageManagerFileGroupHash(filesGroupedByPackageManager,
                deltaScanEnable,
                deltaScanTtl);

        var sbHashesValues = new StringBuilder();

        // Sorting by package manager makes the concatenated hash string independent of the order
        // the calculator returned the groups in, so the same files give the same scan hash across
        // runs.
        var orderedByPackageManagerFileGroupResults = filesGroupedByPackageManagerHashes
            .OrderBy(result =>
                result.PackageManager);

        var deltaScanInfo = new DeltaScanInfo
        {
            TenantId = scanArguments.TenantId,
            ProjectId = scanArguments.ProjectId.ToString(),
            ScanId = scanArguments.ScanId.ToString(),
            DeltaScanEnable = deltaScanEnable,
            DeltaScanTtl = deltaScanTtl
        };

        foreach (var packageManagerFileGroupResult in orderedByPackageManagerFileGroupResults)
        {
            if (!packageManagerFileGroupResult.FixedPackagesVersions)
            {
                scanFixedPackagesVersions = false;
            }

            sbHashesValues.Append(packageManagerFileGroupResult.Hash);

            // Key example: tenant t1, project p and group hash abc give
            // DeltaScanByPackageManager:t1_p_abc; the same group content in another project gets a
            // different key.
            var scanPackageManagerCacheKey =
                $"DeltaScanByPackageManager:{scanArguments.TenantId}_{scanArguments.ProjectId}_{packageManagerFileGroupResult.Hash}";
            var packageManagerPotentialDeltaScan = false;
            var packageManagerDeltaScanReferenceScan = Guid.Empty;
            var packageManagerReferenceScanElapsedTime = 0.0;

            // Per-group references are looked up only on cloud; on-prem runs keep the defaults of
            // no potential delta scan, an empty reference id and zero elapsed time.
            if (IsCloudScanBrimeDorOrSca)
            {
                var packageManagerReferenceScan =
                    await _cacheProvider.GetValue<ReferenceScan>(scanPackageManagerCacheKey);

                if (packageManagerReferenceScan != null)
                {
                    packageManagerPotentialDeltaScan = true;
                    packageManagerDeltaScanReferenceScan = packageManagerReferenceScan.ScanId;
                    // Age of the reference in milliseconds; a reference created two minutes ago
                    // gives 120000.
                    packageManagerReferenceScanElapsedTime =
                        (DateTime.Now - packageManagerReferenceScan.CreationDateTime).TotalMilliseconds;
                }
                else
                {
                    _logger.Debug(
                        $"Unable to find a {packageManagerFileGroupResult.PackageManager} delta scan reference in cache");
                }
            }

            // Per-group entries can only mark a potential delta scan; DeltaScan stays false here
            // whatever the cache holds.
            var packageManagerDeltaScanInfoDetails = new DeltaScanInfoDetails
            {
                Hash = packageManagerFileGroupResult.Hash,
                CacheKey = scanPackageManagerCacheKey,
                PotentialDeltaScan = packageManagerPotentialDeltaScan,
                DeltaScan = false,
                ReferenceScanId = packageManagerDeltaScanReferenceScan,
                ReferenceScanIdStored = false,
                FixedPackagesVersions = packageManagerFileGroupResult.FixedPackagesVersions,
                ReferenceScanElapsedTime = packageManagerReferenceScanElapsedTime
            };

            deltaScanInfo.PackageManagersDeltaScanInfoDetails.Add(
                packageManagerFileGroupResult.PackageManager,
                packageManagerDeltaScanInfoDetails);
        }

        // The project settings and a feature flag's value are appended after all group hashes.
        // Changing either one gives a new scan hash, so earlier references are missed even when
        // the files are unchanged.
        sbHashesValues
            .Append(scanArguments.ProjectSettings)
            .Append(_featureFlags.ScaObfuscationEnabled);

        // The concatenated text is ASCII-encoded and hashed with SHA-256. The result is used both
        // in the scan cache key and in the on-prem reference query.
        var hashesValueBytes = Encoding.ASCII.GetBytes(sbHashesValues.ToString());
        var hashesValueBytesHashed = hashesValueBytes.CalculateSha(HashType.Sha256);
        var scanHash = hashesValueBytesHashed;
        var scanCacheKey = $"DeltaScan:{scanArguments.TenantId}_{scanArguments.ProjectId}_{scanHash}";

        var potentialDeltaScan = false;
        var deltaScan = false;
        var referenceScanId = Guid.Empty;
        var referenceScanElapsedTime = 0.0;

        if (IsCloudScanBrimeDorOrSca)
        {
            var referenceScan = await _cacheProvider.GetValue<ReferenceScan>(scanCacheKey);

            if (referenceScan != null)
            {
                potentialDeltaScan = true;
                referenceScanId = referenceScan.ScanId;
                referenceScanElapsedTime = (DateTime.Now - referenceScan.CreationDateTime).TotalMilliseconds;

                // A cache hit alone only makes this a potential delta scan; the scan is treated as
                // a delta only while DeltaScanEnabled is on.
                if (_featureFlags.DeltaScanEnabled)
                {
                    deltaScan = true;
                }
            }
            else
            {
                _logger.Debug("Unable to find a delta scan reference in cache");
            }
        }
        else if (IsOnPremScanBrimeDor && scanArguments.DeltaScanOnPrem)
        {
            // On-prem BrimeDor runs query the resolver service by project and scan hash only when
            // the scan arguments ask for it. A hit turns delta scan on without checking
            // DeltaScanEnabled; a miss keeps all defaults and logs nothing. On-prem runs that are
            // not BrimeDor take neither branch and stay non-delta.
            var referenceScan =
                await _deltaScanResolverPublicClient.GetReferenceScanAsync(scanArguments.ProjectId, scanHash);

            if (referenceScan != null)
            {
                potentialDeltaScan = true;
                referenceScanId = referenceScan.ScanId;
                referenceScanElapsedTime = (DateTime.Now - referenceScan.CreationDateTime).TotalMilliseconds;
                deltaScan = true;
            }
        }

        // FixedPackagesVersions here is the value combined across all groups in the loop above.
        deltaScanInfo.DeltaScanInfoDetails = new DeltaScanInfoDetails
        {
            Hash = scanHash,
            CacheKey = scanCacheKey,
            PotentialDeltaScan = potentialDeltaScan,
            DeltaScan = deltaScan,
            ReferenceScanId = referenceScanId,
            ReferenceScanIdStored = false,
            FixedPackagesVersions = scanFixedPackagesVersions,
            ReferenceScanElapsedTime = referenceScanElapsedTime
        };

        //Delta Scan on cloud has cache entries (references) with a TTL, but files in storage do not have TTL.
        //We must check if reference for delta scan exists in storage before enabling DeltaScan 
        if (IsCloudScanBrimeDor && deltaScan)
        {
            // Runs only when a delta scan was chosen on cloud BrimeDor; cloud runs that are not
            // BrimeDor skip this storage check.
            var referenceResultExists = await _resultsManager.CheckDependencyResolutionResults(referenceScanId);

            if (!referenceResultExists)
            {
                _logger.Info("Unable to find delta scan reference results file in storage");

                // The scan-level key is removed first, then every per-group key, so later scans
                // stop finding the stale reference. A failed removal is only logged and does not
                // stop the reset of the flags.
                var globalReferenceScanRemoved = await _cacheProvider.RemoveKey(deltaScanInfo.DeltaScanInfoDetails.CacheKey);

                _logger.Debug(globalReferenceScanRemoved
                    ? "Removed delta scan reference from cache"
                    : "Unable to remove delta scan reference from cache");

                deltaScanInfo.DeltaScanInfoDetails.DeltaScan = false;
                deltaScanInfo.DeltaScanInfoDetails.PotentialDeltaScan = false;

                foreach (var (_, packageManagerDeltaScanInfoDetails) in deltaScanInfo
                             .PackageManagersDeltaScanInfoDetails)
                {
                    var packageManagerReferenceScanRemoved =
                        await _cacheProvider.RemoveKey(packageManagerDeltaScanInfoDetails.CacheKey);

                    _logger.Debug(packageManagerReferenceScanRemoved
                        ? "Removed package manager delta scan reference from cache"
                        : "Unable to remove package manager delta scan reference from cache");

                    packageManagerDeltaScanInfoDetails.DeltaScan = false;
                    packageManagerDeltaScanInfoDetails.PotentialDeltaScan = false;
                }
            }
        }

        return deltaScanInfo;
    }

    /// <summary>
    /// Returns the flag's TTL unless it is 0, in which case the configured DeltaScanTtlInDays is
    /// used. For example, flag 0 with config 7 gives 7, and flag 3 gives 3. Any non-zero flag
    /// value, negative included, is used as is.
    /// </summary>
    private int GetDeltaScanTtl()
    {
        var deltaScanTtl = _featureFlags.DeltaScanTtl;

        if (deltaScanTtl == 0)
        {
            deltaScanTtl = _sourceResolverConfiguration.DeltaScanTtlInDays;
        }

        return deltaScanTtl;
    }
}
