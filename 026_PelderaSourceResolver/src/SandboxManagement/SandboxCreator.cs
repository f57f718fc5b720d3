/*
 * Creates the sandbox containers that run dependency resolution, on Kubernetes or with
 * docker-compose. CreateSandbox first works out which execution environments the project needs: it
 * collects resolver-relevant files, asks each analyzer, applies the FedRAMP filter and emits a
 * metric per environment. It writes those environments into the sandbox parameters, has the
 * template manager write a YAML file to the temp folder, applies it and, outside Kubernetes, fixes
 * scan folder ownership, deleting the file afterwards. CreatePackageManagersSandbox does the same
 * for a separate package managers sandbox in secure mode and publishes its name through
 * ContainerInitializer for the readiness waiter.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics.Extensions;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.SandboxManagement.Exceptions;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.SandboxManagement;

public class SandboxCreator : ISandboxCreator
{
    private readonly IReadOnlyCollection<IExecutionEnvironmentAnalyzer> _executionEnvironmentAnalyzers;
    private readonly IDependencyResolutionConfigurationManager _dependencyConfigurationManager;
    private readonly IContainerConfig _containerConfig;
    private readonly ICommandExecutor _commandExecutor;
    private readonly IFolderAnalyzer _folderAnalyzer;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly string _projectPath;
    private readonly ITemplateManager _templateManager;
    private readonly IScanArguments _scanArguments;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly ISourceResolverConfiguration _sourceResolverConfiguration;
    private readonly IContainerNameFactory _containerNameFactory;

    public SandboxCreator(IReadOnlyCollection<IExecutionEnvironmentAnalyzer> executionEnvironmentAnalyzers,
        IDependencyResolutionConfigurationManager dependencyConfigurationManager,
        IProjectContextProvider projectContextProvider, IContainerConfig containerConfig,
        IContainerNameFactory containerNameFactory,
        TemplateManagerFactory templateManagerFactory, ICommandExecutor commandExecutor,
        IFolderAnalyzer folderAnalyzer,
        IFileSystem fileSystem, IExtendedLogger logger, IExecutionTimeCollector executionTimeCollector,
        ISourceResolverConfiguration sourceResolverConfiguration)
    {
        // Project path and scan arguments are captured once here; every later call uses these
        // values.
        var (projectPath, scanArguments) = projectContextProvider.GetProjectContext();

        _dependencyConfigurationManager = dependencyConfigurationManager;
        _executionEnvironmentAnalyzers = executionEnvironmentAnalyzers;
        _containerConfig = containerConfig;
        _containerNameFactory = containerNameFactory;
        // The factory picks the template manager once, by feature flag. Its SecureSandbox value
        // later decides whether CreatePackageManagersSandbox does anything.
        _templateManager = templateManagerFactory.CreateTemplateManager();
        _commandExecutor = commandExecutor;
        _folderAnalyzer = folderAnalyzer;
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _sourceResolverConfiguration = sourceResolverConfiguration;
        _projectPath = projectPath;
        _scanArguments = scanArguments;
    }

    /// <summary>
    /// Environments must be resolved before the template is written, because their count and names
    /// are embedded in the compressed parameters inside the template.
    /// </summary>
    public async Task<string> CreateSandbox(SandboxParameters sandboxParameters)
    {
        var executionEnvironments =
            await _executionTimeCollector.CollectExecutionTimeAsync(GetExecutionEnvironments,
                nameof(GetExecutionEnvironments));
        var templateFilePath = CreateTempFilePath(_scanArguments.InternalExecutionId);

        // These fields must be set before ToSandboxParameter runs below, since it serializes them
        // into the template. For example, two environments give PackageManagersCount 2 and two
        // type names produced by the explicit string conversion.
        sandboxParameters.PackageManagersCount = executionEnvironments.Count;
        var executionEnvironmentTypes = executionEnvironments.Select(executionEnvironment => (string)executionEnvironment).ToList();
        sandboxParameters.ExecutionEnvironments = executionEnvironmentTypes;
        var resourceName =
            await _templateManager.CreateSandboxTemplate(executionEnvironments, templateFilePath,
                sandboxParameters.ToSandboxParameter());

        // The finally block removes the temp YAML whether the apply or the permission step throws.
        // A failed apply still propagates as StartingSandboxException.
        try
        {
            await ExecuteCreateSandboxCommand(templateFilePath, resourceName);
            await ExecuteSetPermissionsOnVolumeFolders(executionEnvironments);
        }
        finally
        {
            _fileSystem.DeleteFile(templateFilePath, _logger);
        }

        return resourceName;
    }

    public async Task<string> CreatePackageManagersSandbox(IEnumerable<ExecutionEnvironment> executionEnvironments)
    {
        // Returns an empty name without creating anything when the selected manager is not the
        // secure one, and PackageManagersPodName is then not set by this method.
        if (!_templateManager.SecureSandbox) return string.Empty;
        // Reuses the caller's collection when it already is one; any other sequence is
        // materialized once, so it is not enumerated twice.
        var executionEnvironmentsList =
            executionEnvironments as IReadOnlyCollection<ExecutionEnvironment> ?? executionEnvironments.ToList();

        var templateFilePath =
            CreatePackageManagersTempFilePath(_scanArguments.InternalExecutionId);

        var resourceName =
            await _templateManager.CreatePackageManagersTemplate(executionEnvironmentsList, templateFilePath);
        try
        {
            await ExecuteCreateSandboxCommand(templateFilePath, resourceName);
            if (_containerConfig.IsKubernetes)
            {
                // The name is published through the static ContainerInitializer only on
                // Kubernetes. SandboxWaiter then polls the job with this label instead of the main
                // pod.
                ContainerInitializer.PackageManagersPodName = resourceName;
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to create package manager sandbox", ex);
        }
        finally
        {
            _fileSystem.DeleteFile(templateFilePath, _logger);
        }

        return resourceName;
    }

    private string CreatePackageManagersTempFilePath(string internalExecutionId)
    {
        var tempPath = _fileSystem.Path.GetTempPath();
        var packageManagersTempPath =
            _fileSystem.Path.Combine(tempPath, $"source-resolver-package-managers-{internalExecutionId}.yml");
        return packageManagersTempPath;
    }

    /// <summary>
    /// Only for docker-compose: creates and chowns the scan folders in the main container, then in
    /// each environment's container. On Kubernetes it does nothing.
    /// </summary>
    private async Task ExecuteSetPermissionsOnVolumeFolders(ISet<ExecutionEnvironment> environments)
    {
        if (!_containerConfig.IsKubernetes)
        {
            var mainContainerName = _templateManager.MainContainerName;
            await SetOwnershipOnScanFolders(mainContainerName);
            
            foreach (var env in environments)
            {
                var containerName = _containerNameFactory.GetContainerName(
                    env,
                    ContainerInitializer.ReleaseName,
                    _scanArguments.InternalExecutionId
                );
                await SetOwnershipOnScanFolders(containerName);
            }
        }
    }

    private async Task SetOwnershipOnScanFolders(string mainContainerName)
    {
        // For example, id abcd-efgh-ij gives /tmp/scans/abcd-efgh-ij/code and
        // /tmp/scans/abcd-efgh-ij/signal. mkdir -p makes a repeat run harmless, and chown hands
        // both folders to uid and gid 65532.
        var scanFolderBasePath = $"/tmp/scans/{_scanArguments.InternalExecutionId}";
        var createDirCmd = $"mkdir -p {scanFolderBasePath}/code {scanFolderBasePath}/signal";
        var chownCmd = $"chown -R 65532:65532 {scanFolderBasePath}/code {scanFolderBasePath}/signal";
        var bashCmd = $"{createDirCmd} && {chownCmd}";

        // Runs as root (-u 0) inside the container that docker ps finds by name filter. The
        // parameter holds whichever container is being fixed, not only the main one.
        var fullCommand = $"docker exec -u 0 $(docker ps -q -f name={mainContainerName}) bash -c '{bashCmd}'";

        var commandRequest = new CommandRequest(string.Empty, fullCommand, ExecutionEnvironment.Default);
        var result = await _commandExecutor.ExecuteCommand(commandRequest);
        
        // A failure only logs a warning, so sandbox creation goes on.
        if (!result.Success)
        {
            _logger.Warning(
                $"Failed to set ownership on scan folders for container {mainContainerName}. ExitCode: {result.ExitCode}. Error: {result.Error}");
        }
    }

    private async Task<ISet<ExecutionEnvironment>> GetExecutionEnvironments()
    {
        var relativeFilePaths = await DependencyResolutionFolderAnalyzerStep(_scanArguments);

        IEnumerable<string> fileSystemEntries = relativeFilePaths;

        var executionEnvironments = await _executionTimeCollector.CollectExecutionTimeAsync(
            () => GetRequiredExecutionEnvironments(fileSystemEntries, _projectPath),
            "GetRequiredExecutionEnvironmentsProcess");

        if (_sourceResolverConfiguration.IsFedrampEnvironment)
        {
            // Filter out exec envs that are not FedRamp-compliant
            executionEnvironments = executionEnvironments.Where(env => env.IsAllowedInFedRamp).ToHashSet();
        }

        // Sends one metric per remaining environment, tagged with the image type and version
        // returned by GetImage.
        foreach (var environment in executionEnvironments)
        {
            var (type, version) = environment.GetImage();
            _logger.BuildMetric("ScanExecutionEnvironment")
                .WithDimension("tenant", _scanArguments.TenantId)
                .WithDimension("project", _scanArguments.ProjectId.ToString())
                .WithDimension("scan_id", _scanArguments.ScanId.ToString())
                .WithDimension("package_manager", type)
                .WithDimension("version", version)
                .Send();
        }

        return executionEnvironments;
    }

    /// <summary>
    /// Lists the files matching the include patterns of all resolvers, minus the default and user
    /// excludes. A null user pattern is replaced by an empty ScanFilePattern.
    /// </summary>
    private async Task<IEnumerable<string>> DependencyResolutionFolderAnalyzerStep(IScanArguments scanArguments)
    {
        var resolutionFilesPattern = _dependencyConfigurationManager.GetAllResolverRequiredFilesPattern();

        var folderAnalyzerParameters = new FolderAnalyzerParameters()
        {
            ExcludePattern = DefaultExcludePatterns.GetAdditionalScanExcludePattern(scanArguments),
            UserExcludePattern = scanArguments.ExcludePatterns ?? new ScanFilePattern(),
            IncludePattern = resolutionFilesPattern
        };

        var fileSystemEntries = await _executionTimeCollector.CollectExecutionTimeAsync(() =>
            _folderAnalyzer.CollectFilesList(folderAnalyzerParameters), "CollectFileListProcess");
        return fileSystemEntries;
    }

    /// <summary>
    /// The HashSet merges an environment reported by several analyzers into one entry. An analyzer
    /// that throws is logged and skipped, so the result can be partial or empty.
    /// </summary>
    private async Task<ISet<ExecutionEnvironment>> GetRequiredExecutionEnvironments(
        IEnumerable<string> relativeFilePaths, string projectPath)
    {
        var executionEnvironments = new HashSet<ExecutionEnvironment>();
        foreach (var executionEnvironmentAnalyzer in _executionEnvironmentAnalyzers)
        {
            try
            {
                var environments =
                    await executionEnvironmentAnalyzer.GetExecutionEnvironment(relativeFilePaths, projectPath);
                foreach (var environment in environments)
                {
                    executionEnvironments.Add(environment);
                }
            }
            catch (Exception ex)
            {
                _logger.Warning(
                    $"Could not analyze execution environment with analyzer: {executionEnvironmentAnalyzer.GetType()}",
                    ex);
            }
        }

        return executionEnvironments;
    }

    /// <summary>
    /// Kubernetes applies the YAML, while docker-compose starts it detached under project name
    /// resourceName. Any non-zero exit code sends a SandboxFailToStart count metric and throws.
    /// </summary>
    private async Task ExecuteCreateSandboxCommand(string templateFilePath, string resourceName)
    {
        var command = _containerConfig.IsKubernetes
            ? $"kubectl apply -f {templateFilePath}"
            : $"docker-compose -p {resourceName} -f {templateFilePath} up -d";

        var commandRequest = new CommandRequest(string.Empty, command, ExecutionEnvironment.Default);
        var result = await _commandExecutor.ExecuteCommand(commandRequest);

        if (result.ExitCode != 0)
        {
            _logger.BuildMetric("SandboxFailToStart")
                .WithDimension("tenant", _scanArguments.TenantId)
                .WithDimension("project", _scanArguments.ProjectId.ToString())
                .WithDimension("exit_code", result.ExitCode.ToString())
                .WithCountValue(1).Send();

            throw new StartingSandboxException(result);
        }
    }

    /// <summary>
    /// Outside Kubernetes this returns a default CommandResult without running anything. On
    /// Kubernetes it returns the event lines that contain the resource name, filtered by grep.
    /// </summary>
    public async Task<CommandResult> GetSandboxEvents(string resourceName)
    {
        if (!_containerConfig.IsKubernetes)
        {
            return new CommandResult();
        }

        var command = $"kubectl get event | grep {resourceName}";
        return await _commandExecutor.ExecuteCommand(
            new CommandRequest("./", command, ExecutionEnvironment.Default) { Root = true });
    }

    /// <summary>
    /// For example, id x gives &lt;temp&gt;/source-resolver-x.yml. This name differs from the
    /// package managers file name, so both files can exist at once.
    /// </summary>
    private string CreateTempFilePath(string internalExecutionId)
    {
        var tempPath = _fileSystem.Path.GetTempPath();
        var absoluteTempFilePath = _fileSystem.Path.Combine(tempPath, $"source-resolver-{internalExecutionId}.yml");
        return absoluteTempFilePath;
    }
}
