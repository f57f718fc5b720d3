/*
 * Runs a scan entirely locally and writes its outputs to files instead of sending them to the SCA
 * service. When delta scanning is requested, it first looks up the project through the BrimeDor
 * client, then either stores the project id in scanArguments or turns delta scanning off.
 * Container resolution and the source resolver then run at the same time. After both finish, the
 * SBOM, evidence and container files are written, and a SAST scan runs only when a SAST result
 * path is given. Validation comes last, so every output already exists when an incomplete result
 * throws, and the returned status is always Offline.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using ScaAppClient;
using ScaResolver.ScanExecutor.Sast;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using ImageResolver;
using ImageResolver.Domain.FileExtractors.FilesExtractor;
using ScaAppClient.ServiceClients.BrimeDorProjects;

namespace ScaResolver.ScanExecutor;

public sealed class OfflineScanExecutor
{
    private readonly IExtendedLogger _logger;
    private readonly ISastService _sastService;
    private readonly ISourceResolver _sourceResolver;
    private readonly ICustomConverter _customConverter;
    private readonly IImageSourceCodeResolver _imageSourceCodeResolver;
    private readonly IFilesExtractor _filesExtractor;
    private readonly IBrimeDorProjectsClient _brimeDorProjectsClient;

    public OfflineScanExecutor(
        ICustomConverter customConverter, 
        ISourceResolver sourceResolver, 
        ISastService sastService,
        IExtendedLogger logger, 
        IImageSourceCodeResolver imageSourceCodeResolver,
        IFilesExtractor filesExtractor, 
        IBrimeDorProjectsClient brimeDorProjectsClient)
    {
        _logger = logger;
        _imageSourceCodeResolver = imageSourceCodeResolver;
        _filesExtractor = filesExtractor;
        _sastService = sastService;
        _sourceResolver = sourceResolver;
        _customConverter = customConverter;
        _brimeDorProjectsClient = brimeDorProjectsClient;
    }

    /// <summary>
    /// Only scanArguments is checked; projectName is used only when delta scanning is requested.
    /// </summary>
    public async Task<ScaAppResult> ScanProject(
        string projectName,
        string scanPath,
        string? outputFilePath,
        bool breakOnManifestFailure,
        ScanArguments scanArguments,
        SastScanArguments sastScanArguments,
        IPrivateDependencyInfo? privateDependencyInfo,
        string containerResultsPath, 
        bool enableContainerScan,
        IEnumerable<string> containerImages,
        bool sbomFirstEnabled,
        string sbomOutputPath,
        string sbomFileName)
    {
        scanArguments.EnsureNotNull(nameof(scanArguments));

        // scanArguments is changed here before the resolver receives it: an empty Guid means the
        // project was not found, so delta scanning is turned off; any other id is stored in
        // ProjectId.
        if (scanArguments.DeltaScanOnPrem)
        {
            var projectId = await _brimeDorProjectsClient.GetProjectAsync(projectName).ConfigureAwait(false);
            if (projectId == Guid.Empty)
            {
                scanArguments.DeltaScanOnPrem = false;
            }
            else
            {
                scanArguments.ProjectId = projectId;
            }
        }

        var tasks = new List<Task>();
        
        var imageResolverTask = 
            GetContainerResolutionResult(scanPath, scanArguments, enableContainerScan, containerResultsPath, containerImages);
        tasks.Add(imageResolverTask);

        var sourceResolverTask = 
            _sourceResolver.ScanProjectAsync(scanPath, scanArguments, 
                Array.Empty<Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.ExecutionEnvironment>(), privateDependencyInfo);
        tasks.Add(sourceResolverTask);

        // Both tasks must finish before any output is written; a fault in either one rethrows
        // here, and no files are saved.
        await Task.WhenAll(tasks);
        
        if (sbomFirstEnabled)
        {
            // A null sbomOutputPath falls back to scanPath. For example, a null output path,
            // scanPath "repo" and sbomFileName "sbom.json" give "repo/sbom.json". An empty
            // sbomOutputPath is not replaced and yields just "sbom.json".
            var sbomFilePath = Path.Combine(sbomOutputPath ?? scanPath, sbomFileName);
            await SaveSbomResults(sourceResolverTask.Result, sbomFilePath).ConfigureAwait(false);
        }
        await SaveEvidenceResults(sourceResolverTask.Result, outputFilePath).ConfigureAwait(false);
        await SaveContainerResults(imageResolverTask.Result, containerResultsPath);
        
        // The SAST scan runs only when a result path is set, after dependency resolution, and
        // without a project id; its text output is written to that same path.
        if (!sastScanArguments.SastResultPath.IsNullOrEmpty())
        {
            var sastScanTask = _sastService.ScanSastScanAsync(sastScanArguments, scanPath);
            SaveSastResults(await sastScanTask, sastScanArguments.SastResultPath);
        }

        ValidateSourceResolverResult(sourceResolverTask.Result, breakOnManifestFailure);
        
        // The scan id comes from the resolver result's own metadata, because no service call
        // produces one here.
        return new ScaAppResult
        {
            ScanId = sourceResolverTask.Result.ScanMetadata.ScanArguments.ScanId,
            ScanStatusCode = ScanStatusCode.Offline
        };
    }
    
    /// <summary>
    /// Differs from the cloud executor: resolution is skipped, and an empty ContainerResolution
    /// returned, when containerResultsPath is empty as well as when container scanning is disabled.
    /// On success, it logs the image and package counts; on an invalid result, it logs the error
    /// and returns null.
    /// </summary>
    private async Task<ImageResolver.Domain.ContainerResolution?> GetContainerResolutionResult(
        string scanPath, 
        IScanArguments scanArguments, 
        bool isContainerScanningEnabled,
        string containerResultsPath,
        IEnumerable<string> containerImages)
    {
        if (!isContainerScanningEnabled || containerResultsPath.IsNullOrEmpty()) 
            return new ImageResolver.Domain.ContainerResolution();

        var analyzedDockerfiles = _filesExtractor.ExtractDockerfilesPaths(scanPath);
        var analyzedSettingsFiles = _filesExtractor.ExtractDockerfilesEnvPaths(scanPath);
        var analyzeDockerComposeFiles = _filesExtractor.ExtractDockerComposeFilesPaths(scanPath, scanArguments.ExcludePatterns.Patterns);
        var analyzeHelmFiles = _filesExtractor.ExtractHelmTemplateFilePaths(scanPath, scanArguments.ExcludePatterns.Patterns);
        
        var sourcecodeScanModel = new ImageResolver.Domain.ScaResolver.SourceCodeScanModel
        {
            ScanId = scanArguments.ScanId,
            TenantId = scanArguments.TenantId,
            ProjectFolderPath = scanPath,
            InputFilesToScan = new ImageResolver.Domain.Models.InputFilesToScan
            {
                AnalyzedDockerfiles = analyzedDockerfiles,
                AnalyzedSettingsFiles = analyzedSettingsFiles,
                AnalyzeDockerComposeFiles = analyzeDockerComposeFiles,
                AnalyzeHelmFiles = analyzeHelmFiles
            },
            Images = containerImages
        };
        
        var result = await _imageSourceCodeResolver.ExtractImagesAndResolvePackages(sourcecodeScanModel);
        if (result.IsValid)
        {
            _logger.Info($@"Containers Resolution finished successfully",
                new { ImagesCount = result.Result?.ContainerImages?.Count, DependenciesCount = result.Result?.ContainerPackages?.Count});
            return result.Result;
        }
        
        _logger.Error(result.Error, result.Exception);
        return null;
    }

    /// <summary>
    /// A blank path skips saving. Otherwise the parent directory is created when missing, and only
    /// permission errors are wrapped as InsufficientPermissions.
    /// </summary>
    private async Task SaveEvidenceResults(SourceResolverResult sourceResolverResult, string? saveEvidencePath)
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
    /// Writes the SAST output as raw text and runs synchronously. It has the same blank-path,
    /// directory and permission rules as the other save methods.
    /// </summary>
    private static void SaveSastResults(string? sastResult, string? sastResultsFilePath)
    {
        if (sastResultsFilePath.IsNullOrWhitespace())
            return;

        try
        {
            var directory = Path.GetDirectoryName(sastResultsFilePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            File.WriteAllText(sastResultsFilePath, sastResult);
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new ScanExecutionException($"Cannot save sast results, not enough permissions for the path: {sastResultsFilePath}",
                ErrorCodes.InsufficientPermissions, ex);
        }
    }
    
    /// <summary>
    /// The resolution passed in may be null after a failed image resolution, and it goes to the
    /// serializer as it is.
    /// </summary>
    private async Task SaveContainerResults(ImageResolver.Domain.ContainerResolution? containerResolution, string? saveContainersPath)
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
    /// Has no blank-path check, because the caller always builds the path with Path.Combine. It
    /// passes the resolver's SbomResult with a true third argument, and logs the path once it has
    /// been written.
    /// </summary>
    private async Task SaveSbomResults(SourceResolverResult result, string sbomFilePath)
    {
        try
        {
            var directory = Path.GetDirectoryName(sbomFilePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            
            await _customConverter.SerializeToJsonFile(result.SbomResult, sbomFilePath, true);
            _logger.Info($"SBOM written to: {sbomFilePath}");
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new ScanExecutionException($"Cannot save SBOM, not enough permissions for the path: {sbomFilePath}",
                ErrorCodes.InsufficientPermissions, ex);
        }
    }
    
    /// <summary>
    /// Throws PackageManagerError only when the result is incomplete and breakOnManifestFailure is
    /// true; otherwise the validator's log is the only trace of the failure.
    /// </summary>
    private void ValidateSourceResolverResult(SourceResolverResult sourceResolverResult, bool breakOnManifestFailure)
    {
        var sourceResolverResultIsIncomplete = SourceResolverResultValidator
            .SourceResolverResultIsIncomplete(sourceResolverResult, _logger);
        
        if (sourceResolverResultIsIncomplete && breakOnManifestFailure)
            throw new ScanExecutionException($"Failed to resolve dependencies for some package manager.", ErrorCodes.PackageManagerError);
    }
}
