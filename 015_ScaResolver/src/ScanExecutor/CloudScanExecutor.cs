/*
 * Runs a project's dependency scan, or replays one saved to files, and sends the results to the
 * SCA service for risk analysis. ScanProjectAsync starts container image resolution, the SAST scan
 * and the source resolver at the same time and waits for all three. It then writes the evidence
 * and container files, checks the resolver result and calls AnalyzeRiskAsync.
 * UploadScanFromFileAsync loads earlier resolver, SAST and container results from files instead of
 * scanning, then follows the same analysis steps. Both methods fetch the report summary, warnings,
 * link and policy evaluation only for a Success status. With cloud analysis disabled,
 * ScanProjectAsync only scans and saves files, and never calls the service.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.ScaResolver.ManifestFiles;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using ScaResolver.ScanExecutor.Sast;
using ScaAppClient;
using ScaAppClient.ServiceClients.AccessControl;
using ScaAppClient.ServiceClients.RiskReport.DTO;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using ImageResolver;
using ImageResolver.Domain;
using ImageResolver.Domain.FileExtractors.FilesExtractor;
using ScaAppClient.ServiceClients.PolicyManagement.DTO;

namespace ScaResolver.ScanExecutor;

public sealed class CloudScanExecutor
{
    private readonly IExtendedLogger _logger;
    private readonly ISastService _sastService;
    private readonly IScaAppClient _scaAppClient;
    private readonly ISourceResolver _sourceResolver;
    private readonly ICustomConverter _customConverter;
    private readonly IImageSourceCodeResolver _imageSourceCodeResolver;
    private readonly IFilesExtractor _filesExtractor;
    private readonly IManifestFilesContextProvider _manifestFilesContextProvider;
    private readonly IStoreScanFiles _storeManifestFiles;

    public CloudScanExecutor(
        ICustomConverter customConverter,
        ISourceResolver sourceResolver,
        IScaAppClient scaAppClient,
        ISastService sastService,
        IExtendedLogger logger, 
        IImageSourceCodeResolver imageSourceCodeResolver, 
        IFilesExtractor filesExtractor,
        IManifestFilesContextProvider manifestFilesContextProvider,
        IStoreScanFiles storeManifestFiles)
    {
        _customConverter = customConverter;
        _sourceResolver = sourceResolver;
        _scaAppClient = scaAppClient;
        _sastService = sastService;
        _logger = logger;
        _imageSourceCodeResolver = imageSourceCodeResolver;
        _filesExtractor = filesExtractor;
        _manifestFilesContextProvider = manifestFilesContextProvider;
        _storeManifestFiles = storeManifestFiles;
    }

    /// <summary>
    /// Only projectName, scanArguments and scaAppUrl are checked up front; scanPath and the other
    /// arguments reach the resolvers unchecked.
    /// </summary>
    public async Task<ScaAppResult> ScanProjectAsync(
        string projectName,
        string scanPath,
        ScanArguments scanArguments,
        AccessControlCredentials? accessControlCredentials,
        string scaAppUrl,
        string saveEvidencePath,
        bool disableCloudAnalysis,
        bool noUploadManifest,
        SastScanArguments sastScanArguments,
        string? version,
        IPrivateDependencyInfo privateDependencyInfo,
        IEnumerable<string> scanTags,
        bool breakOnManifestFailure,
        string? saveContainersPath,
        bool enableContainerScan,
        IEnumerable<string> containerImages)
    {
        projectName.EnsureNotNullOrWhitespace(nameof(projectName));
        scanArguments.EnsureNotNull(nameof(scanArguments));
        scaAppUrl.EnsureNotNullOrWhitespace(nameof(scaAppUrl));

        // Authentication is skipped when cloud analysis is disabled, because that branch never
        // calls the service.
        if (accessControlCredentials != null && !disableCloudAnalysis)
        {
            await _scaAppClient.AuthenticateAsync(accessControlCredentials).ConfigureAwait(false);
        }

        if (disableCloudAnalysis)
        {
            // The local branch runs container resolution and the source resolver side by side, but
            // it does not pass privateDependencyInfo to the resolver. It writes the evidence and
            // container files only after both tasks finish, then returns Offline without
            // validating the result.
            var localImageResolverResult = GetContainerResolutionResult(scanPath, scanArguments, enableContainerScan, containerImages);
            var localScanResult = _sourceResolver.ScanProjectAsync(scanPath, scanArguments, Array.Empty<Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.ExecutionEnvironment>());
            await Task.WhenAll(localScanResult, localImageResolverResult).ConfigureAwait(false);
            await SaveEvidenceResults(localScanResult.Result, saveEvidencePath).ConfigureAwait(false);
            await SaveContainerResults(localImageResolverResult.Result, saveContainersPath);
            return new ScaAppResult { ScanStatusCode = ScanStatusCode.Offline };
        }

        // The project id must exist before the SAST scan starts, because it is passed to
        // ScanSastScanAsync and later to the analysis and report link.
        var projectId = await _scaAppClient.GetOrCreateProjectAsync(projectName).ConfigureAwait(false);
        
        var containerResultsTask = GetContainerResolutionResult(scanPath, scanArguments, enableContainerScan, containerImages);
        var sastScanTask = _sastService.ScanSastScanAsync(sastScanArguments, scanPath, projectId);
        var scanResult = _sourceResolver.ScanProjectAsync(scanPath, scanArguments, Array.Empty<Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.ExecutionEnvironment>(), privateDependencyInfo);
        
        // All three tasks run at the same time; if any of them faults, WhenAll rethrows and
        // nothing below runs, so no files are saved.
        await Task.WhenAll(sastScanTask, scanResult, containerResultsTask);
        
        // Results are saved before validation, so the evidence and container files are still
        // written when ValidateSourceResolverResult throws for an incomplete result.
        await SaveEvidenceResults(scanResult.Result, saveEvidencePath).ConfigureAwait(false);
        await SaveContainerResults(containerResultsTask.Result, saveContainersPath);
        
        // This throws only when the result is incomplete and breakOnManifestFailure is true;
        // otherwise an incomplete result is still sent for analysis.
        ValidateSourceResolverResult(scanResult.Result, breakOnManifestFailure);

        // Starts as an empty collection, so with noUploadManifest the analysis call gets no
        // manifests rather than null.
        var manifests = new List<ManifestFile>().AsReadOnly() as IReadOnlyCollection<ManifestFile>;
        
        if (!noUploadManifest)
            manifests = _manifestFilesContextProvider.GetManifests();

        // The container result may be null when image resolution failed. When container scanning
        // is disabled, it is an empty ContainerResolution.
        var scaAppResult = await _scaAppClient.AnalyzeRiskAsync(scanResult.Result, sastScanTask.Result, containerResultsTask.Result, projectId, version, manifests, scanTags).ConfigureAwait(false);
        // The scan id is kept for the policy evaluation request made after the report details.
        var scanId = scaAppResult.ScanId;

        // The report summary, warnings, link and policy are fetched only when the service returns
        // a Success status. Every other status returns the analysis result as it came back.
        if (scaAppResult.ScanStatusCode != ScanStatusCode.Success) return scaAppResult;

        // These calls run one after another. A failure while fetching the summary or warnings
        // propagates to the caller, while GetPolicyEvaluationAsync swallows its own failures.
        scaAppResult.RiskReportSummary = await _scaAppClient.GetRiskReportSummaryAsync(scaAppResult.RiskReportId);
        scaAppResult.RiskReportWarnings = await _scaAppClient.GetRiskReportWarningsAsync(scaAppResult.RiskReportId);
        scaAppResult.RiskReportUrl = 
            BuildRiskReportLink(scaAppUrl, projectId.ToString(), scaAppResult.RiskReportId.ToString());
        scaAppResult.PolicyEvaluation = await GetPolicyEvaluationAsync(scanId);
            
        return scaAppResult;
    }
    
    /// <summary>
    /// Returns an empty ContainerResolution when scanning is disabled, and null when the image
    /// resolver reports an invalid result, after logging its error. Dockerfile and env-file
    /// discovery take only the scan path, while compose and Helm discovery also honour the scan's
    /// exclude patterns.
    /// </summary>
    private async Task<ContainerResolution?> GetContainerResolutionResult(
        string scanPath, 
        IScanArguments scanArguments, 
        bool isContainerScanningEnabled,
        IEnumerable<string> containerImages)
    {
        if (!isContainerScanningEnabled) return new ContainerResolution();

        var analyzedDockerfiles = _filesExtractor.ExtractDockerfilesPaths(scanPath);
        var analyzedSettingsFiles = _filesExtractor.ExtractDockerfilesEnvPaths(scanPath);
        var analyzeDockerComposeFiles = _filesExtractor.ExtractDockerComposeFilesPaths(scanPath, scanArguments.ExcludePatterns.Patterns);
        var analyzeHelmFiles = _filesExtractor.ExtractHelmTemplateFilePaths(scanPath, scanArguments.ExcludePatterns.Patterns);

        var imageResolverResult = await _imageSourceCodeResolver.ExtractImagesAndResolvePackages(new ImageResolver.Domain.ScaResolver.SourceCodeScanModel
        {
            ScanId = scanArguments.ScanId,
            TenantId = scanArguments.TenantId,
            InputFilesToScan = new()
            {
                AnalyzedDockerfiles = analyzedDockerfiles,
                AnalyzedSettingsFiles = analyzedSettingsFiles,
                AnalyzeDockerComposeFiles = analyzeDockerComposeFiles,
                AnalyzeHelmFiles = analyzeHelmFiles
            },
            ProjectFolderPath = scanPath,
            Images = containerImages
        });
        
        if (imageResolverResult.IsValid) return imageResolverResult.Result;

        _logger.Error(imageResolverResult.Error, imageResolverResult.Exception);
        return null;
    }

    /// <summary>
    /// Replays a scan from saved files: unlike ScanProjectAsync, it has no disable flag, so given
    /// credentials are always used to authenticate.
    /// </summary>
    public async Task<ScaAppResult> UploadScanFromFileAsync(
        string projectName,
        string scaAppUrl,
        string? manifestsPath,
        string resolverResultPath,
        SastScanArguments sastScanArguments,
        AccessControlCredentials? accessControlCredentials,
        string version,
        IEnumerable<string> scanTags,
        bool breakOnManifestFailure,
        string containersResultPath)
    {
        projectName.EnsureNotNullOrWhitespace(nameof(projectName));
        scaAppUrl.EnsureNotNullOrWhitespace(nameof(scaAppUrl));
        
        if (accessControlCredentials != null)
        {
            await _scaAppClient.AuthenticateAsync(accessControlCredentials).ConfigureAwait(false);
        }

        // The project id is needed before GetSastResults, which either scans against this project
        // or switches on its exploitable path setting.
        var projectId = await _scaAppClient.GetOrCreateProjectAsync(projectName).ConfigureAwait(false);
        // The three loads run one after another. A resolver or container file that deserializes to
        // null stops the upload with a ParsingError.
        var sourceResolverResult = await GetPreviousSourceResolverResult(resolverResultPath);
        var sastResult = await GetSastResults(projectId, sastScanArguments);
        var containerResults = await GetPreviousContainersResult(containersResultPath);

        ValidateSourceResolverResult(sourceResolverResult, breakOnManifestFailure);

        var manifests = new List<ManifestFile>().AsReadOnly() as IReadOnlyCollection<ManifestFile>;
        
        // Manifests are stored from the package manager files named in the saved resolver result,
        // using default ScanArguments. Store runs before GetManifests, which then supplies the
        // collection sent for analysis.
        if (!string.IsNullOrEmpty(manifestsPath))
        {
            var dependencyResults = sourceResolverResult.DependencyResolutionResults.Select(x => x.PackageManagerFile);
            await _storeManifestFiles.Store(manifestsPath, new ScanArguments(), dependencyResults);
            manifests = _manifestFilesContextProvider.GetManifests();
        }
        
        var scaAppResult = await _scaAppClient
                . AnalyzeRiskAsync(sourceResolverResult, sastResult, containerResults, projectId, version, manifests, scanTags)
                .ConfigureAwait(false);
        var scanId= scaAppResult.ScanId;

        // Same rule as the live scan: the report details are only filled in when the status is
        // Success.
        if (scaAppResult.ScanStatusCode != ScanStatusCode.Success) return scaAppResult;

        scaAppResult.RiskReportSummary = await _scaAppClient.GetRiskReportSummaryAsync(scaAppResult.RiskReportId);
        scaAppResult.RiskReportWarnings = await _scaAppClient.GetRiskReportWarningsAsync(scaAppResult.RiskReportId);
        scaAppResult.RiskReportUrl = 
            BuildRiskReportLink(scaAppUrl, projectId.ToString(), scaAppResult.RiskReportId.ToString());
        scaAppResult.PolicyEvaluation = await GetPolicyEvaluationAsync(scanId);
            
        return scaAppResult;
    }

    /// <summary>
    /// With no SastResultPath a fresh SAST scan runs with an empty scan path; otherwise the saved
    /// text is read, and exploitable path is switched on for the project.
    /// </summary>
    private async Task<string> GetSastResults(Guid scaProjectId, SastScanArguments arguments)
    {
        if (arguments.SastResultPath.IsNullOrEmpty())
        {
            return await _sastService.ScanSastScanAsync(arguments, string.Empty, scaProjectId);
        }

        var results = await GetPreviousSastResults(arguments.SastResultPath);
        await _sastService.ToggleExploitablePath(scaProjectId, true);
        return results;
    }

    /// <summary>
    /// A file that deserializes to null is reported as a ParsingError naming the path.
    /// </summary>
    private async Task<SourceResolverResult> GetPreviousSourceResolverResult(string resolverResultPath)
    {
        var resolverResult = await _customConverter
            .DeserializeFromJsonFile<SourceResolverResult>(resolverResultPath)
            .ConfigureAwait(false);

        if (resolverResult == null)
            throw new ScanExecutionException(
                $"The resolver result provided is not in the correct format. " +
                $"Path to the provided file {resolverResultPath}"
                , ErrorCodes.ParsingError);
        
        return resolverResult;
    }

    /// <summary>
    /// The file is read as raw text and returned unparsed; a missing file surfaces as the exception
    /// thrown by File.ReadAllTextAsync.
    /// </summary>
    private static async Task<string> GetPreviousSastResults(string sastResultPath)
    {
        var sastResults = await File.ReadAllTextAsync(sastResultPath);
        
        if (sastResults == null)
            throw new ScanExecutionException(
                $"The Sast results provided is not in the correct format. Path to the provided file {sastResultPath}",
                ErrorCodes.ParsingError);
        
        return sastResults;
    }
    
    /// <summary>
    /// A blank path means no container results were saved, so null is returned and the analysis
    /// gets no container data; a file that deserializes to null is a ParsingError.
    /// </summary>
    private async Task<ContainerResolution?> GetPreviousContainersResult(string containersResultPath)
    {
        if (containersResultPath.IsNullOrWhitespace()) return null;
        
        var containerResult = await _customConverter
            .DeserializeFromJsonFile<ContainerResolution>(containersResultPath)
            .ConfigureAwait(false);

        if (containerResult == null)
            throw new ScanExecutionException(
                $"The containers resolution result provided is not in the correct format. " +
                $"Path to the provided file is: {containersResultPath}"
                , ErrorCodes.ParsingError);
        
        return containerResult;  
    }
    
    /// <summary>
    /// Trailing slashes are trimmed so the hash route joins with exactly one slash. For example,
    /// "base//" with project P and report R gives "base/#/projects/P/reports/R/packages/all".
    /// </summary>
    private static string BuildRiskReportLink(string scaAppUrl, string projectId, string riskReportId)
    {
        var baseUrl = scaAppUrl.TrimEnd('/');
        return $"{baseUrl}/#/projects/{projectId}/reports/{riskReportId}/packages/all";
    }
    
    /// <summary>
    /// A blank path turns saving off. A missing parent directory is created first; a bare file name
    /// has no directory part and is written relative to the working directory. Only permission
    /// failures become InsufficientPermissions; other IO errors propagate unchanged.
    /// </summary>
    private async Task SaveEvidenceResults(SourceResolverResult sourceResolverResult, string saveEvidencePath)
    {
        if (saveEvidencePath.IsNullOrWhitespace())
            return;
        try
        {
            var directory = Path.GetDirectoryName(saveEvidencePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            await _customConverter.SerializeToJsonFile(sourceResolverResult, saveEvidencePath);
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new ScanExecutionException($"Cannot save evidence report, not enough permissions for the path: {saveEvidencePath}",
                ErrorCodes.InsufficientPermissions, ex);
        }
    }
    
    /// <summary>
    /// Follows the same rules as SaveEvidenceResults for the container resolution: skipped on a
    /// blank path, creates the directory, and wraps only permission errors.
    /// </summary>
    private async Task SaveContainerResults(ContainerResolution containerResolution, string saveContainersPath)
    {
        if (saveContainersPath.IsNullOrWhitespace())
            return;
        
        try
        {
            var directory = Path.GetDirectoryName(saveContainersPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            await _customConverter.SerializeToJsonFile(containerResolution, saveContainersPath);
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new ScanExecutionException($"Cannot save containers report, not enough permissions for the path: {saveContainersPath}",
                ErrorCodes.InsufficientPermissions, ex);
        }
    }

    /// <summary>
    /// The validator logs through _logger and reports whether any package manager failed; the flag
    /// decides whether that failure stops the scan.
    /// </summary>
    private void ValidateSourceResolverResult(SourceResolverResult sourceResolverResult, bool breakOnManifestFailure)
    {
        var sourceResolverResultIsIncomplete = SourceResolverResultValidator
            .SourceResolverResultIsIncomplete(sourceResolverResult, _logger);
        
        if (sourceResolverResultIsIncomplete && breakOnManifestFailure)
            throw new ScanExecutionException($"Failed to resolve dependencies for some package manager.", ErrorCodes.PackageManagerError);
    }

    /// <summary>
    /// Any failure is logged as a warning and turned into an empty list, so a policy lookup error
    /// never fails an otherwise successful analysis.
    /// </summary>
    private async Task<IReadOnlyCollection<PolicyDto>> GetPolicyEvaluationAsync(Guid scanId)
    {
        try
        {
            var policyEvaluation = await _scaAppClient.GetPolicyEvaluationAsync(scanId).ConfigureAwait(false);
            return policyEvaluation;
        }
        catch (Exception ex)
        {
            _logger.Warning("There was a problem getting the policy evaluation.", ex);
            return new List<PolicyDto>();
        }
    }
}
