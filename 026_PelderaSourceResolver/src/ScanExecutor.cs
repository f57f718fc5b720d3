/*
 * Runs a whole-project dependency scan and returns one SourceResolverResult. ScanProjectAsync
 * returns early with a result from _scaResolverChecker when it gives one. Otherwise it collects
 * manifest-file metadata from the folder and builds resolution configurations. It then asks the
 * subclass's delta-scan step whether dependencies changed, resolves them per package manager only
 * when they did, and appends fingerprint results. Subclasses supply the delta-scan analysis and
 * may override the configuration and store hooks. scanArguments comes from the project context
 * captured at construction, and the scan mutates it in place (exclude patterns,
 * HasUserConfigurationFiles).
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.DeltaScan;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.DeltaScan;
using Peldera.SourceResolver.Infrastructure.DeltaScanContextConfiguration;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.Interfaces.DeltaScan;
using Peldera.SourceResolver.Interfaces.FingerprintsParser;
using Peldera.SourceResolver.Interfaces.PredictScanTime;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Npm;
using Peldera.Logging.Metrics;
using Microsoft.Extensions.Logging;
using Exception = System.Exception;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.ScaResolverResults;

namespace Peldera.SourceResolver;

/// <summary>
/// Base scan pipeline; DeltaScanAnalyzerStep is the only member a subclass must implement.
/// </summary>
public abstract class ScanExecutor : IScanExecutor
{
    private readonly IExtendedLogger _logger;
    private readonly IFolderAnalyzer _folderAnalyzer;
    private readonly IScaResolverChecker _scaResolverChecker;
    /// <summary>
    /// May be null; every use in ScanProjectAsync checks for null first, so scan-time prediction is
    /// optional.
    /// </summary>
    private readonly Interfaces.PredictScanTime.IPredictScanTimeService _predictScanTimeService;
    /// <summary>
    /// Taken once from the provider in the constructor, so every scan run by this instance sees the
    /// same project path and the same mutable scan-arguments object.
    /// </summary>
    private readonly IProjectContext _projectContext;
    private readonly IResolutionResultsAggregator _resultsAggregator;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFingerprintsFileParser _fingerprintsFileParser;
    private readonly IDependencyResolvingService _dependencyResolvingService;
    private readonly IResolutionConfigurationGenerator _dependencyConfigurationGenerator;
    private readonly IDependencyResolutionConfigurationManager _dependencyConfigurationManager;
    private readonly IConfigurationFileMetadataProvider _configurationFileMetadataProvider;

    public ScanExecutor(IExtendedLogger logger,
        IFolderAnalyzer folderAnalyzer,
        IScaResolverChecker scaResolverChecker,
        IPredictScanTimeService predictScanTimeService,
        IProjectContextProvider projectContextProvider,
        IResolutionResultsAggregator resultsAggregator,
        IExecutionTimeCollector executionTimeCollector,
        IDependencyResolvingService dependencyResolvingService,
        IResolutionConfigurationGenerator configurationGenerator,
        IDependencyResolutionConfigurationManager configurationManager,
        IFingerprintsFileParser fingerprintsFileParser,
        IDeltaScanContextProvider deltaScanContextProvider,
        IDeltaScanAnalyzer deltaScanAnalyzer,
        IDeltaScanResolverPublicClient deltaScanResolverPublicClient,
        IConfigurationFileMetadataProvider configurationFileMetadataProvider)
    {
        _logger = logger;
        _folderAnalyzer = folderAnalyzer;
        _resultsAggregator = resultsAggregator;
        _scaResolverChecker = scaResolverChecker;
        _predictScanTimeService = predictScanTimeService;
        _executionTimeCollector = executionTimeCollector;
        // GetProjectContext is called here rather than per scan, so a context the provider changes
        // later is not picked up by this instance.
        _projectContext = projectContextProvider.GetProjectContext();
        _fingerprintsFileParser = fingerprintsFileParser;
        _configurationFileMetadataProvider = configurationFileMetadataProvider;
        _dependencyConfigurationGenerator = configurationGenerator;
        _dependencyConfigurationManager = configurationManager;
        _dependencyResolvingService = dependencyResolvingService;
    }

    public async Task<SourceResolverResult> ScanProjectAsync(
        IReadOnlyCollection<ExecutionEnvironment> executionEnvironments)
    {
        // Captured before any work so the aggregator can compute the duration of the whole scan,
        // including the early-exit paths.
        var startTime = DateTime.UtcNow;
        var (projectPath, scanArguments) = _projectContext;
        _logger.StartMessage("project folder scan", projectPath: projectPath);

        var backwardResolverResult = await _scaResolverChecker.CheckIfItComesFromScaResolver(projectPath);
        // A non-null result means the project was already handled by the SCA resolver path; that
        // result is returned as-is after emitting a count metric of 1 or 0 for deprecated INI
        // configuration.
        if (backwardResolverResult != null)
        {
            _logger.WriteMetric(new ExtendedMetric("UsingDeprecatedConfiguration")
            {
                Value = scanArguments.UsingDeprecatedConfigurationIni ? 1 : 0,
                Type = MetricType.Count,
                Dimensions = new Dictionary<string, string>
                {
                    {nameof(ScanMetadataDocument.ProjectId), scanArguments.ProjectId.ToString()},
                    {nameof(ScanMetadataDocument.ScanId), scanArguments.ScanId.ToString()},
                    {nameof(ScanMetadataDocument.TenantId), scanArguments.TenantId},
                    {
                        nameof(scanArguments.UsingDeprecatedConfigurationIni),
                        scanArguments.UsingDeprecatedConfigurationIni.ToString()
                    }
                }
            });

            return backwardResolverResult;
        }

        // Records whether the early, manifest-independent estimate succeeded, so the second
        // estimate after manifests are known runs only as a fallback.
        var scanTimeHasBeenPredicted = false;
        if (_predictScanTimeService != null)
        {
            scanTimeHasBeenPredicted = await _predictScanTimeService.LogEstimatedScanTime();
        }

        // Virtual hook that runs before folder analysis, so an override can change configuration
        // that later steps read; the base version does nothing.
        await ApplyConfigurations(executionEnvironments, projectPath);

        var metadata = await _executionTimeCollector.CollectExecutionTimeAsync(() =>
            DependencyResolutionFolderAnalyzerStep(scanArguments), FolderScanMeasuredActionNames.FolderAnalyzer);

        // SBOM-binaries-only mode skips configuration generation, delta-scan analysis and
        // dependency resolution; the result carries only folder and fingerprint metadata, an empty
        // resolution list, no delta scan and Guid.Empty as the reference scan id.
        if (scanArguments.EnableSbomFirst && scanArguments.SbomBinariesOnly)
        {
            metadata = await _fingerprintsFileParser.AppendResultsFromFingerprintsFile(metadata, projectPath);
            return await _resultsAggregator.BuildSourceResolverResult(startTime, metadata,
                new List<PackageManagerResolutionResults>(), false, Guid.Empty, false);
        }

        // This mutates the shared ExcludePatterns list after folder analysis has already run, so
        // only the later steps see the additional default patterns merged into the user patterns.
        scanArguments.ExcludePatterns.Patterns.AddRange(DefaultExcludePatterns.GetAdditionalScanExcludePattern(scanArguments).Patterns);
        var dependencyResolutionConfigurations = await _executionTimeCollector.CollectExecutionTimeAsync(
            () => _dependencyConfigurationGenerator.GetConfigurationsForManifestFiles(metadata),
            FolderScanMeasuredActionNames.DependencyResolveOptionsAnalyzer);

        // Reset on each scan, so a previous scan's value on the shared arguments object does not
        // leak; it becomes true only if the metadata index below holds at least one entry.
        scanArguments.HasUserConfigurationFiles = false;
        var configurationFiles = await _dependencyConfigurationGenerator.GetConfigurationFiles();

        var configurationFilesIndex = _configurationFileMetadataProvider.GetAllMetadata();
        var configurationFilesMetadata = new List<FileMetadata>();
        foreach (var configFile in configurationFilesIndex)
        {
            // Each entry contributes its key to the file-name list and its value to the metadata
            // list, so both lists grow together for every index entry.
            configurationFiles.Add(configFile.Key);
            configurationFilesMetadata.Add(configFile.Value);
            scanArguments.HasUserConfigurationFiles = true;
        }

        // Sorting gives the delta-scan step a file order that does not depend on how the generator
        // or the metadata index enumerate; e.g. ["b.json","a.json"] becomes ["a.json","b.json"].
        configurationFiles.Sort();

        var deltaScanInfo = await DeltaScanAnalyzerStep(metadata,
            dependencyResolutionConfigurations.ToList(), configurationFiles, configurationFilesMetadata);

        // Additional files are excluded from prediction and resolution but are still passed to the
        // delta-scan step above. The Where is deferred, so each consumer below re-runs the filter.
        var scanManifests = dependencyResolutionConfigurations.Where(d => !d.ResolveOptions.IsAdditionalFile);

        // Fallback estimate that uses the manifest list, run only when the service exists and the
        // first estimate returned false.
        if (_predictScanTimeService != null && !scanTimeHasBeenPredicted)
        {
            await _predictScanTimeService.LogEstimatedScanTime(scanManifests);
        }

        var packageManagerResolutionResults = new List<PackageManagerResolutionResults>();
        // When the delta-scan step reports no change, resolution is skipped and the result keeps
        // the reference scan id that the step supplied.
        if (!deltaScanInfo.DeltaScanInfoDetails.DeltaScan)
        {
            packageManagerResolutionResults = await _executionTimeCollector.CollectExecutionTimeAsync(
                () => ResolveProjectDependencies(scanManifests), FolderScanMeasuredActionNames.DependencyResolver);

            // After a full resolution, the current scan is offered as a future reference under the
            // computed hash and TTL; the returned flag reports whether it was stored (always false
            // in the base class).
            deltaScanInfo.DeltaScanInfoDetails.ReferenceScanIdStored = await DeltaScanStoreStep(
                scanArguments.ProjectId, scanArguments.ScanId, deltaScanInfo.DeltaScanInfoDetails.Hash, deltaScanInfo.DeltaScanTtl);
        }
        else
        {
            _logger.Info("Skipped dependency resolution due to unchanged declared dependencies");
        }

        // Fingerprint results are appended on both the delta and full paths, after any resolution
        // work.
        metadata = await _fingerprintsFileParser.AppendResultsFromFingerprintsFile(metadata, projectPath);
        return await _resultsAggregator.BuildSourceResolverResult(startTime, metadata,
            packageManagerResolutionResults, deltaScanInfo.DeltaScanInfoDetails.DeltaScan, deltaScanInfo.DeltaScanInfoDetails.ReferenceScanId, deltaScanInfo.DeltaScanInfoDetails.ReferenceScanIdStored);
    }

    /// <summary>
    /// Extension point for subclasses; receives the execution environments that the base pipeline
    /// otherwise never reads.
    /// </summary>
    protected virtual Task ApplyConfigurations(IReadOnlyCollection<ExecutionEnvironment> executionEnvironments, string projectPath)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Default store step stores nothing and reports false, so ReferenceScanIdStored stays false
    /// unless a subclass overrides it.
    /// </summary>
    protected virtual Task<bool> DeltaScanStoreStep(Guid projectId, Guid scanId, string hash, int ttlInDays)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    /// Must return non-null DeltaScanInfo with DeltaScanInfoDetails set, because ScanProjectAsync
    /// dereferences both without checks; its DeltaScan flag decides whether resolution runs.
    /// </summary>
    protected abstract Task<DeltaScanInfo> DeltaScanAnalyzerStep(
        IReadOnlyCollection<FileMetadata> metadata,
        IReadOnlyCollection<ManifestResolvingConfiguration> dependencyResolutionConfigurations,
        List<string> configurationFiles,
        IReadOnlyCollection<FileMetadata> configurationFilesMetadata);

    /// <summary>
    /// Return files by their extension (e.g. package-lock.json).
    /// </summary>
    private async Task<IReadOnlyCollection<FileMetadata>> DependencyResolutionFolderAnalyzerStep(IScanArguments scanArguments)
    {
        // The include pattern is the union of files that any configured resolver needs, so folder
        // analysis returns only candidate manifest files.
        var scanFilePattern = _dependencyConfigurationManager.GetAllResolverRequiredFilesPattern();
        var folderAnalyzerParameters = new FolderAnalyzerParameters
        {
            ExcludePattern = DefaultExcludePatterns.GetAdditionalScanExcludePattern(scanArguments),
            UserExcludePattern = scanArguments.ExcludePatterns ?? new ScanFilePattern(),
            IncludePattern = scanFilePattern,
        };
        var metadata = await _folderAnalyzer.CollectFileMetadata(folderAnalyzerParameters);
        return metadata;
    }

    private async Task<List<PackageManagerResolutionResults>> ResolveProjectDependencies(IEnumerable<ManifestResolvingConfiguration> dependencyResolutionConfigurations)
    {
        // Grouping by dependency type makes each package manager a separate unit of work; GroupBy
        // keeps groups in order of first appearance, so the final result order follows the input.
        var resolutionConfigurations = dependencyResolutionConfigurations
            .GroupBy(p => p.ResolveOptions.DependencyType);

        var packageManagerActions = resolutionConfigurations
            .Select(ExecuteDependencyResolutionByPackageManager).ToList();

        // Groups run concurrently, while manifests within one group run one after another in
        // ExecuteDependencyResolutionByPackageManager.
        await Task.WhenAll(packageManagerActions);

        // Reading the results only after WhenAll means each task has already finished, so .Result
        // does not block.
        var results = GetTaskPackageManagerResolutionResults(packageManagerActions);
        _logger.FinishMessage("package managers scan");

        return results;
    }

    private async Task<List<PackageManagerResolutionResults>> ExecuteDependencyResolutionByPackageManager(IGrouping<DependencyType, ManifestResolvingConfiguration> configurations)
    {
        var packageManagersResults = new List<PackageManagerResolutionResults>();

        // Non-Npm groups are materialized in input order; only Npm groups are reordered.
        var orderedManifestConfigurations = configurations.ToArray();
        if (configurations.Key == DependencyType.Npm)
        {
            orderedManifestConfigurations = OrderNpmConfigurations(configurations);
        }

        foreach (var manifestConfiguration in orderedManifestConfigurations)
        {
            // Each manifest is timed on its own and tagged with its relative path and resolving
            // module type, so per-file timings can be told apart.
            var results = await _executionTimeCollector.CollectExecutionTimeForManifestFileAsync(
                () => TryToResolveDependencies(manifestConfiguration), FolderScanMeasuredActionNames.DependencyResolver,
                manifestConfiguration.ManifestFileRelativePath, manifestConfiguration.ResolveOptions.DependencyType.DependencyTypeToResolvingModuleType().ToString());

            packageManagersResults.Add(results);
        }

        return packageManagersResults;
    }

    private async Task<PackageManagerResolutionResults> TryToResolveDependencies(ManifestResolvingConfiguration manifestConfiguration)
    {
        try
        {
            // Any exception from the resolving service is turned into a failed result below, so
            // one bad manifest does not stop the rest of its group or the other groups.
            var resolverResults =
                await _dependencyResolvingService.ResolveDependenciesConfig(manifestConfiguration);
            return resolverResults;
        }
        catch (Exception exception)
        {
            _logger.FailMessage(lineDescription: $"manifest file: {manifestConfiguration.ManifestFileRelativePath}", exception: exception);
            // The failure entry names the manifest file and uses the Unknown module type, because
            // resolution never reached a module.
            var dependencyResolutionResult = GetFailedDependencyResolutionResult(manifestConfiguration);
            return new PackageManagerResolutionResults(dependencyResolutionResult.ToArray(), false); ;
        }
    }

    private static List<PackageManagerResolutionResults> GetTaskPackageManagerResolutionResults(List<Task<List<PackageManagerResolutionResults>>> actions)
    {
        var results = new List<PackageManagerResolutionResults>();
        foreach (var task in actions)
        {
            // Results are flattened in group order, then manifest order within each group.
            results.AddRange(task.Result);
        }
        return results;
    }

    private static ManifestResolvingConfiguration[] OrderNpmConfigurations(IEnumerable<ManifestResolvingConfiguration> configurations)
    {
        // Sort keys: Npm options allowing dependency installation get 1, Npm options forbidding it
        // get 2, any other options type gets 3. OrderBy is stable, so [other, npm-no-install,
        // npm-install] becomes [npm-install, npm-no-install, other], and ties keep their input
        // order.
        return configurations.OrderBy(c =>
        {
            if (c.ResolveOptions is not NpmResolveOptions npmResolveOptions) return 3;
            if (!npmResolveOptions.InstallDependenciesAllowed) return 2;
            return 1;
        }).ToArray();
    }

    private static DependencyResolutionResult GetFailedDependencyResolutionResult(IManifestFileResolveParams manifestConfiguration)
    {
        // Placeholder result that marks the manifest as FailedResolution, so the failure still
        // shows up in the aggregated output.
        return new DependencyResolutionResult
        {
            PackageManagerFile = manifestConfiguration.ManifestFileRelativePath,
            DependencyResolverStatus = DependencyResolverStatus.FailedResolution,
            ResolvingModuleType = ResolvingModuleType.Unknown
        };
    }
}
