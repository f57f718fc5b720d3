/*
 * Writes Docker Compose files for a sandbox in which the source-resolver container and the package
 * manager containers live in separate files. CreateSandboxTemplate fills the embedded compose
 * template for the main container and blanks out its dependency and package manager placeholders.
 * CreatePackageManagersTemplate builds one service block per execution environment from a second
 * embedded template and writes it to its own path. Both read embedded YAML into a StringBuilder,
 * replace placeholders in place, create the target directory and write under the scan cancellation
 * token. Container names join the release name with the scan's internal execution id, so both
 * files point to the same scan.
 */
using System.Collections;
using System.Text;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.SandboxManagement.Docker;

/// <summary>
/// Secure template manager that only mounts the source code into the source-resolver container.
/// </summary>
public sealed class SecureTemplateManager : ITemplateManager
{
    private readonly IExecutionEnvironmentDataProvider _executionEnvironmentDataProvider;
    private readonly IDebuggerConfiguration _debuggerConfiguration;
    private readonly IContainerConfig _containerConfig;
    private readonly IContainerNameFactory _containerNameFactory;
    /// <summary>
    /// Fetched once at construction, so every template write observes the same scan-wide
    /// cancellation.
    /// </summary>
    private readonly CancellationTokenContext _scanCancellationToken;
    /// <summary>
    /// Captured once. Its InternalExecutionId appears in every container name and fills the
    /// templates' execution id placeholder.
    /// </summary>
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    
    /// <summary>
    /// These values are written as the "user" entry and as the first group in group_add.
    /// </summary>
    private const int NonRootUserId = 65532;
    private const int NonRootGroupId = 65532;

    /// <summary>
    /// Creates a new instance of the SecureTemplateManager class.
    /// </summary>
    public SecureTemplateManager(
        IExecutionEnvironmentDataProvider executionEnvironmentDataProvider,
        ICancellationTokenProvider cancellationTokenProvider,
        IDebuggerConfiguration debuggerConfiguration,
        IContainerConfig containerConfig,
        IContainerNameFactory containerNameFactory,
        IScanArgumentsProvider scanArgumentsProvider,
        IFileSystem fileSystem,
        IExtendedLogger logger)
    {
        _scanCancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        _executionEnvironmentDataProvider = executionEnvironmentDataProvider;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _debuggerConfiguration = debuggerConfiguration;
        _containerConfig = containerConfig;
        _containerNameFactory = containerNameFactory;
        _fileSystem = fileSystem;
        _logger = logger;
    }
    
    /// <summary>
    /// Creates a secure sandbox template that doesn't include package manager containers.
    /// </summary>
    public async Task<string> CreateSandboxTemplate(IEnumerable<ExecutionEnvironment> executionEnvironments, string templateFilePath, string parameters)
    {
        string mainContainerName;
        
        try
        {
            // Each call reads a fresh copy of the resource, so replacements never carry over
            // between calls.
            var sandboxTemplate = await ReadTemplateAsync("Resources.composeTemplate.yml");
            
            mainContainerName = MainContainerName;

            // With DockerGroupId "999" the group list becomes group_add: [ "65532", "999" ]. When
            // DockerGroupId is null, empty or whitespace, only group_add: [ "65532" ] is written.
            string dockerGroupParameter = string.IsNullOrWhiteSpace(_containerConfig.DockerGroupId) ? string.Empty : $", \"{_containerConfig.DockerGroupId}\"";
            string userParameter = $"user: \"{NonRootUserId}:{NonRootGroupId}\"";
            string groupParameter = $"group_add: [ \"{NonRootGroupId}\"{dockerGroupParameter} ]";
            // This is null when the variable is unset. StringBuilder.Replace treats a null
            // replacement as empty, so the placeholder is then simply removed.
            string githubToken = Environment.GetEnvironmentVariable("GithubToken");

            // StringBuilder.Replace changes every occurrence in place and returns the same
            // builder, so a placeholder may appear any number of times in the template.
            sandboxTemplate = sandboxTemplate.Replace("{InternalExecutionId}", _scanArguments.InternalExecutionId);
            sandboxTemplate = sandboxTemplate.Replace("{ContainerImage}", ContainerInitializer.Image);
            sandboxTemplate = sandboxTemplate.Replace("{MainContainerName}", mainContainerName);
            sandboxTemplate = sandboxTemplate.Replace("{SandboxParameters}", parameters);
            sandboxTemplate = sandboxTemplate.Replace("{ContainerUser}", userParameter);
            sandboxTemplate = sandboxTemplate.Replace("{ContainerGroupList}", groupParameter);
            sandboxTemplate = sandboxTemplate.Replace("{DependsOn}", string.Empty); // No longer needed
            sandboxTemplate = sandboxTemplate.Replace("{PackageManagers}", string.Empty); // Remove placeholder
            sandboxTemplate = sandboxTemplate.Replace("{GithubToken}", githubToken);
            sandboxTemplate = sandboxTemplate.Replace("{ImageRegistry}", _containerConfig.SourceResolverEcr);

            // Apply debugger configuration
            sandboxTemplate = ReplaceDebuggerSection(sandboxTemplate);

            // Creates the parent folder when needed so that the write below does not fail on a
            // missing directory. Directory is null only for a root path.
            var fileInfo = _fileSystem.FileInfo.New(templateFilePath);
            fileInfo.Directory?.Create();

            var sandboxContent = sandboxTemplate.ToString();
            
            // Safeguard against sensitive data in logs
            var loggedContent = string.IsNullOrEmpty(githubToken) ? sandboxContent : sandboxContent.Replace(githubToken, "***");
            // The token is masked only when it is set, because string.Replace rejects an empty
            // search value. The written file still receives the real token.
            _logger.Debug($"Using secure sandbox template {loggedContent}");

            // The scan's combined token cancels the write if the scan is stopped.
            await _fileSystem.File.WriteAllTextAsync(
                templateFilePath, 
                sandboxContent, 
                _scanCancellationToken.ScanCombinedCancellationToken);
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to create secure sandbox template.", ex);
            // A bare throw keeps the original stack trace after the error is logged.
            throw;
        }

        // The returned name is the value MainContainerName exposes, captured before any
        // replacement ran.
        return mainContainerName;
    }

    /// <summary>
    /// Creates a secure package managers container template.
    /// </summary>
    public async Task<string> CreatePackageManagersTemplate(IEnumerable<ExecutionEnvironment> executionEnvironments, string templateFilePath)
    {
        try
        {
            var packageManagersTemplate = await ReadTemplateAsync("Resources.packageManagersComposeTemplate.yml");
            // The service blocks are inserted before the execution id placeholder is replaced, so
            // any {InternalExecutionId} inside them is filled by the next replacement.
            var packageManagersSection = await CreatePackageManagersSection(executionEnvironments);
            
            packageManagersTemplate = packageManagersTemplate.Replace("{PackageManagers}", packageManagersSection);
            packageManagersTemplate = packageManagersTemplate.Replace("{InternalExecutionId}", _scanArguments.InternalExecutionId);

            var fileInfo = _fileSystem.FileInfo.New(templateFilePath);
            fileInfo.Directory?.Create();

            var templateContent = packageManagersTemplate.ToString();
            
            // No token placeholder is filled in this template, so its content is logged as
            // written.
            _logger.Debug($"Using package managers template {templateContent}");

            await _fileSystem.File.WriteAllTextAsync(
                templateFilePath, 
                templateContent, 
                _scanCancellationToken.ScanCombinedCancellationToken);
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to create package managers template.", ex);
            throw;
        }

        // Callers get the package managers container name derived from the execution id, not a
        // name built from the environments.
        return PackageManagersContainerName;
    }

    /// <summary>
    /// Gets the name of the main source resolver container.
    /// </summary>
    public string MainContainerName => $"{ContainerInitializer.ReleaseName}source-resolver-{_scanArguments.InternalExecutionId}";
    
    /// <summary>
    /// Gets the name of the package managers container.
    /// </summary>
    public string PackageManagersContainerName => $"{ContainerInitializer.ReleaseName}package-managers-{_scanArguments.InternalExecutionId}";

    /// <summary>
    /// Indicates if the ScanRequest is for Secure Sandbox
    /// </summary>
    public bool SecureSandbox => true;

    /// <summary>
    /// No need of image pulling in docker context
    /// </summary>
    public Task<string> CreatePullImagesTemplate(string templateFilePath) =>
        throw new NotImplementedException("There is no need to pull images on docker context");

    /// <summary>
    /// Starts with an empty line so the first block begins below the placeholder's line, then
    /// appends each environment's block indented by two spaces. With no environments the section is
    /// only that line break.
    /// </summary>
    private async Task<string> CreatePackageManagersSection(IEnumerable<ExecutionEnvironment> executionEnvironments)
    {
        var packageManagers = new StringBuilder();

        packageManagers.AppendLine(string.Empty);
        foreach (var executionEnvironment in executionEnvironments)
        {
            // Blocks are awaited one at a time, so they appear in the order the environments are
            // enumerated.
            var packageManagerContainer = await CreatePackageManagerContainer(executionEnvironment);
            AppendIndentString(packageManagers, packageManagerContainer, 2);
        }

        return packageManagers.ToString();
    }
    
    /// <summary>
    /// The image comes from the data provider and the name from the name factory, keyed by
    /// environment, release name and execution id. Each call reads its own template copy, so the
    /// two replacements touch only this block.
    /// </summary>
    private async Task<string> CreatePackageManagerContainer(ExecutionEnvironment executionEnvironment)
    {
        var containerImage = _executionEnvironmentDataProvider.GetPackageManagerImage(executionEnvironment);
        var packageManagerContainerTemplate = await ReadTemplateAsync("Resources.packageManagerContainer.yml");
        var containerName = _containerNameFactory.GetContainerName(executionEnvironment, ContainerInitializer.ReleaseName, _scanArguments.InternalExecutionId);

        return packageManagerContainerTemplate
            .Replace("{ContainerImage}", containerImage)
            .Replace("{ContainerName}", containerName)
            .ToString();
    }

    /// <summary>
    /// Opens the embedded resource keyed by this type and the given name and returns its whole text
    /// in a StringBuilder, so callers can replace placeholders in place.
    /// </summary>
    private static async Task<StringBuilder> ReadTemplateAsync(string resourceName)
    {
        await using var workflowFile = EmbeddedResourceExtensions.OpenResourceStream(new EmbeddedResourceKey<SecureTemplateManager>(resourceName));
        using var reader = new StreamReader(workflowFile);
        
        var template = await reader.ReadToEndAsync();
        return new StringBuilder(template);
    }

    /// <summary>
    /// Prefixes every line of the input with the given number of spaces and ends each line with a
    /// newline. For example, "a\nb" with 2 appends "  a" and "  b" on separate lines; an empty
    /// input appends nothing.
    /// </summary>
    private static void AppendIndentString(StringBuilder packageManagers, string input, int spaces)
    {
        using var stringReader = new StringReader(input);
        string line;

        while ((line = stringReader.ReadLine()) is not null)
        {
            packageManagers.Append(new string(' ', spaces));
            packageManagers.AppendLine(line);
        }
    }

    /// <summary>
    /// Both debugger placeholders are filled in either branch, so the written file never keeps
    /// either literal. A disabled debugger gets a delay of "0" whatever its configured value.
    /// </summary>
    private StringBuilder ReplaceDebuggerSection(StringBuilder sandboxTemplate)
    {
        if (_debuggerConfiguration.DebuggerEnabled)
        {
            sandboxTemplate = sandboxTemplate.Replace("{DebuggerEnabled}", "true");
            sandboxTemplate = sandboxTemplate.Replace("{DebuggerDelay}", $"{_debuggerConfiguration.DebuggerDelay}");
        }
        else
        {
            sandboxTemplate = sandboxTemplate.Replace("{DebuggerEnabled}", "false");
            sandboxTemplate = sandboxTemplate.Replace("{DebuggerDelay}", "0");
        }
        return sandboxTemplate;
    }
}
