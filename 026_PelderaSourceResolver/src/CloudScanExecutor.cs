/*
 * Fills in two steps of the ScanExecutor flow. DeltaScanAnalyzerStep passes the step's inputs,
 * together with this scan's arguments, straight to the delta-scan analyzer. DeltaScanStoreStep
 * records a finished scan as a reference. The cache is used when the configuration says cloud;
 * otherwise the delta-scan service is used, and only when both the configuration and the scan
 * arguments allow on-prem delta scan. The step's boolean result tells whether anything was stored.
 */
using Peldera.Distributed.Cache;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.DeltaScan;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.Infrastructure.DeltaScan;
using Peldera.SourceResolver.Infrastructure.DeltaScanContextConfiguration;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.Interfaces.DeltaScan;
using Peldera.SourceResolver.Interfaces.FingerprintsParser;
using Peldera.SourceResolver.Interfaces.PredictScanTime;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.ScaResolverResults;

namespace Peldera.SourceResolver;

/// <summary>
/// The scan executor with delta scan: the analyzer decides whether resolution can be skipped, and
/// after a full resolution the scan is stored as the reference where the analyzer looks for one
/// (the distributed cache in the cloud, the delta-scan service on-prem).
/// </summary>
public sealed class CloudScanExecutor : ScanExecutor
{
    /// <summary>
    /// The analyzer and client also go to the base constructor; they are kept here for the
    /// overridden steps.
    /// </summary>
    private readonly IDeltaScanAnalyzer _deltaScanAnalyzer;
    private readonly IDeltaScanResolverPublicClient _deltaScanResolverPublicClient;
    private readonly IDistributedCacheProvider _cacheProvider;
    private readonly ISourceResolverConfiguration _configuration;
    private readonly IScanArguments _scanArguments;

    public CloudScanExecutor(IExtendedLogger logger, IFolderAnalyzer folderAnalyzer, IScaResolverChecker scaResolverChecker,
        IPredictScanTimeService predictScanTimeService, IProjectContextProvider projectContextProvider,
        IResolutionResultsAggregator resultsAggregator, IExecutionTimeCollector executionTimeCollector,
        IDependencyResolvingService dependencyResolvingService, IResolutionConfigurationGenerator configurationGenerator,
        IDependencyResolutionConfigurationManager configurationManager, IFingerprintsFileParser fingerprintsFileParser,
        IDeltaScanContextProvider deltaScanContextProvider, IDeltaScanAnalyzer deltaScanAnalyzer,
        IDeltaScanResolverPublicClient deltaScanResolverPublicClient, IConfigurationFileMetadataProvider configurationFileMetadataProvider,
        IDistributedCacheProvider cacheProvider, ISourceResolverConfiguration configuration)
        : base(logger, folderAnalyzer, scaResolverChecker, predictScanTimeService, projectContextProvider, resultsAggregator,
            executionTimeCollector, dependencyResolvingService, configurationGenerator, configurationManager, fingerprintsFileParser,
            deltaScanContextProvider, deltaScanAnalyzer, deltaScanResolverPublicClient, configurationFileMetadataProvider)
    {
        _deltaScanAnalyzer = deltaScanAnalyzer;
        _deltaScanResolverPublicClient = deltaScanResolverPublicClient;
        _cacheProvider = cacheProvider;
        _configuration = configuration;
        // Read once, from the project context present when the executor is built, so that context
        // has to be set up before this type is resolved. Both steps use these arguments.
        _scanArguments = projectContextProvider.GetProjectContext().ScanArguments;
    }

    /// <summary>
    /// The scan arguments are the only added input; the four collections pass through unchanged.
    /// </summary>
    protected override Task<DeltaScanInfo> DeltaScanAnalyzerStep(IReadOnlyCollection<FileMetadata> metadata,
        IReadOnlyCollection<ManifestResolvingConfiguration> dependencyResolutionConfigurations, List<string> configurationFiles,
        IReadOnlyCollection<FileMetadata> configurationFilesMetadata) =>
        _deltaScanAnalyzer.GetDeltaScanInfo(_scanArguments, metadata, dependencyResolutionConfigurations, configurationFiles, configurationFilesMetadata);

    /// <summary>
    /// ttlInDays sets how long the reference lives: in the cloud it is the cache entry's expiry,
    /// and on-prem it is passed to the service call.
    /// </summary>
    protected override async Task<bool> DeltaScanStoreStep(Guid projectId, Guid scanId, string hash, int ttlInDays)
    {
        // Cloud takes precedence, so when IsCloud is set the service is never called. With tenant
        // 7 the key is "DeltaScan:7_<projectId>_<hash>", and the result is whatever PutValue
        // reports.
        if (_configuration.IsCloud)
        {
            // The key the analyzer reads the whole-scan reference from; local time, as it measures the elapsed time.
            return await _cacheProvider.PutValue($"DeltaScan:{_scanArguments.TenantId}_{projectId}_{hash}",
                new ReferenceScan(scanId, DateTime.Now), TimeSpan.FromDays(ttlInDays));
        }

        // The && chain short-circuits: unless IsBrimeDor and DeltaScanOnPrem are both true, no
        // request is sent and false is returned, so the caller treats the reference as not stored.
        return _configuration.IsBrimeDor && _scanArguments.DeltaScanOnPrem &&
               await _deltaScanResolverPublicClient.PostReferenceScanAsync(projectId, hash, scanId, true, ttlInDays);
    }
}
