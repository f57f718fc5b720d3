/*
 * Writes a single Docker Compose file holding the source-resolver container together with one
 * service per package manager execution environment. CreateSandboxTemplate inserts the package
 * manager service blocks and a depends_on list naming the same containers. It then fills the
 * remaining placeholders, applies the debugger settings, creates the target directory and writes
 * the file under the scan's cancellation token. Services and depends_on entries get their names
 * from the same name factory call, so each listed dependency matches a generated service. The
 * separate package manager and image-pull templates are not supported here, and asking for them
 * throws.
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

public sealed class TemplateManager : ITemplateManager
{
    private readonly IExecutionEnvironmentDataProvider _executionEnvironmentDataProvider;
    private readonly IDebuggerConfiguration _debuggerConfiguration;
    private readonly IContainerConfig _containerConfig;
    private readonly IContainerNameFactory _containerNameFactory;
    /// <summary>
    /// Obtained once from the provider, so the write in CreateSandboxTemplate is cancelled together
    /// with the scan.
    /// </summary>
    private readonly CancellationTokenContext _scanCancellationToken;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Supplies the FedRAMP flag that is written into the compose file as a YAML boolean.
    /// </summary>
    private readonly ISourceResolverConfiguration _sourceResolverConfiguration;
    
    private const int NonRootUserId = 65532;
    private const int NonRootGroupId = 65532;

    public TemplateManager(IExecutionEnvironmentDataProvider executionEnvironmentDataProvider,
        ICancellationTokenProvider cancellationTokenProvider,
        IDebuggerConfiguration debuggerConfiguration,
        IContainerConfig containerConfig,
        IContainerNameFactory containerNameFactory,
        IScanArgumentsProvider scanArgumentsProvider, 
        IFileSystem fileSystem,
        IExtendedLogger logger,
        ISourceResolverConfiguration sourceResolverConfiguration)
    {
        _scanCancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        _executionEnvironmentDataProvider = executionEnvironmentDataProvider;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _debuggerConfiguration = debuggerConfiguration;
        _containerConfig = containerConfig;
        _containerNameFactory = containerNameFactory;
        _fileSystem = fileSystem;
        _logger = logger;
        _sourceResolverConfiguration = sourceResolverConfiguration;

    }
    
    public async Task<string> CreateSandboxTemplate(IEnumerable<ExecutionEnvironment> executionEnvironments, string templateFilePath, string parameters)
    {
        string mainContainerName;
        
        try
        {
            // A fresh copy of the embedded template is read on each call, so earlier replacements
            // never leak into the next file.
            var sandboxTemplate = await ReadTemplateAsync("Resources.composeTemplate.yml");
            var packageManagersSection = await CreatePackageManagersSection(executionEnvironments);
            
            // The service blocks and depends_on are inserted before the other placeholders are
            // replaced, so placeholders such as {InternalExecutionId} inside the inserted text are
            // also filled by the replacements below.
            sandboxTemplate = sandboxTemplate.Replace("{PackageManagers}", packageManagersSection);
            
            var dependsOnSection = CreateDependsOnSection(executionEnvironments);
            sandboxTemplate = sandboxTemplate.Replace("{DependsOn}", dependsOnSection);
            
            mainContainerName = MainContainerName;

            // For example, DockerGroupId "999" gives group_add: [ "65532", "999" ], and a blank
            // DockerGroupId gives group_add: [ "65532" ].
            string dockerGroupParameter = string.IsNullOrWhiteSpace(_containerConfig.DockerGroupId) ? string.Empty : $", \"{_containerConfig.DockerGroupId}\"";
            string userParameter = $"user: \"{NonRootUserId}:{NonRootGroupId}\"";
            string groupParameter = $"group_add: [ \"{NonRootGroupId}\"{dockerGroupParameter} ]";
            // An unset variable returns null, and replacing with null removes the placeholder,
            // leaving an empty value.
            string githubToken = Environment.GetEnvironmentVariable("GithubToken");

            sandboxTemplate = sandboxTemplate.Replace("{InternalExecutionId}", _scanArguments.InternalExecutionId);
            sandboxTemplate = sandboxTemplate.Replace("{ContainerImage}", ContainerInitializer.Image);
            sandboxTemplate = sandboxTemplate.Replace("{MainContainerName}", mainContainerName);
            sandboxTemplate = sandboxTemplate.Replace("{SandboxParameters}", parameters);
            sandboxTemplate = sandboxTemplate.Replace("{ContainerUser}", userParameter);
            sandboxTemplate = sandboxTemplate.Replace("{ContainerGroupList}", groupParameter);
            sandboxTemplate = sandboxTemplate.Replace("{GithubToken}", githubToken);
            sandboxTemplate = sandboxTemplate.Replace("{ImageRegistry}", _containerConfig.SourceResolverEcr);
            // bool.ToString gives "True" or "False"; lowering the case yields the YAML literals
            // true and false.
            sandboxTemplate = sandboxTemplate.Replace("{IsFedrampEnvironment}", _sourceResolverConfiguration.IsFedrampEnvironment.ToString().ToLower());

            // Apply debugger configuration
            sandboxTemplate = ReplaceDebuggerSection(sandboxTemplate);

            var fileInfo = _fileSystem.FileInfo.New(templateFilePath);
            // Creates the parent folder when needed; this is a no-op when it already exists.
            fileInfo.Directory?.Create();

            var sandboxContent = sandboxTemplate.ToString();
            
            // Safeguard against sensitive data in logs
            var loggedContent = string.IsNullOrEmpty(githubToken) ? sandboxContent : sandboxContent.Replace(githubToken, "***");
            // The masking is skipped when no token is set, because string.Replace throws on an
            // empty search value.
            _logger.Debug($"Using sandbox template {loggedContent}");

            // Written with the scan's combined token, so a stopped scan aborts the write.
            await _fileSystem.File.WriteAllTextAsync(
                templateFilePath, 
                sandboxContent, 
                _scanCancellationToken.ScanCombinedCancellationToken);
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to create sandbox template.", ex);
            // Logs and rethrows with the original stack, so callers still see the underlying
            // failure.
            throw;
        }

        return mainContainerName;
    }

    /// <summary>
    /// With a release name "r-" and execution id "42" this yields "r-source-resolver-42", matching
    /// the name CreateSandboxTemplate returns.
    /// </summary>
    public string MainContainerName => $"{ContainerInitializer.ReleaseName}source-resolver-{_scanArguments.InternalExecutionId}";

    /// <summary>
    /// Package manager services live in the main file here, so there is no separate container name
    /// and reading this property throws.
    /// </summary>
    public string PackageManagersContainerName => throw new NotImplementedException("Package managers are included in the main sandbox template");

    /// <summary>
    /// Indicates if the ScanRequest is for Secure Sandbox
    /// </summary>
    public bool SecureSandbox => false;

    /// <summary>
    /// No need of image pulling in docker context
    /// </summary>
    public Task<string> CreatePullImagesTemplate(string templateFilePath) =>
        throw new NotImplementedException("There is no need to pull images on docker context");

    /// <summary>
    /// No need of package managers template in docker context
    /// </summary>
    public Task<string> CreatePackageManagersTemplate(IEnumerable<ExecutionEnvironment> executionEnvironments, string templateFilePath) =>
        throw new NotImplementedException("Package managers are included in the main sandbox template");

    /// <summary>
    /// Begins with a line break so the first block starts below the placeholder, then adds each
    /// environment's block indented two spaces, in enumeration order.
    /// </summary>
    private async Task<string> CreatePackageManagersSection(IEnumerable<ExecutionEnvironment> executionEnvironments)
    {
        var packageManagers = new StringBuilder();

        packageManagers.AppendLine(string.Empty);
        foreach (var executionEnvironment in executionEnvironments)
        {
            var packageManagerContainer = await CreatePackageManagerContainer(executionEnvironment);
            AppendIndentString(packageManagers, packageManagerContainer, 2);
        }

        return packageManagers.ToString();
    }

    /// <summary>
    /// Returns an empty string when there are no environments, which removes the placeholder
    /// entirely. Otherwise it returns a depends_on key followed by one "- name" line per
    /// environment, each indented six spaces. For example, names a and b give "depends_on:", "
    /// - a" and "      - b". The key line itself carries no indentation, so its position comes from
    /// where the placeholder sits.
    /// </summary>
    private string CreateDependsOnSection(IEnumerable<ExecutionEnvironment> executionEnvironments)
    {
        if (!executionEnvironments.Any())
        {
            return string.Empty;
        }
        
        var dependsOn = new StringBuilder();
        dependsOn.AppendLine("depends_on:");

        foreach (var executionEnvironment in executionEnvironments)
        {
            // Same factory and arguments as CreatePackageManagerContainer, so each entry names a
            // service generated above.
            var containerName = _containerNameFactory.GetContainerName(executionEnvironment,
                ContainerInitializer.ReleaseName, 
                _scanArguments.InternalExecutionId);
            
            var dependency = $"- {containerName}";
            AppendIndentString(dependsOn, dependency, 6);
        }
        
        // TrimEnd drops the trailing newline added by AppendLine, so the text after the
        // placeholder stays on its own line.
        return dependsOn.ToString().TrimEnd();
    }
    
    /// <summary>
    /// Builds one service block by filling the image and container name into a fresh copy of the
    /// container template.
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
    /// Reads the embedded resource keyed by this type and name completely, returning a builder that
    /// callers edit in place.
    /// </summary>
    private static async Task<StringBuilder> ReadTemplateAsync(string resourceName)
    {
        await using var workflowFile = EmbeddedResourceExtensions.OpenResourceStream(new EmbeddedResourceKey<TemplateManager>(resourceName));
        using var reader = new StreamReader(workflowFile);
        
        var template = await reader.ReadToEndAsync();
        return new StringBuilder(template);
    }

    /// <summary>
    /// Each input line is prefixed with the given count of spaces and terminated with a newline;
    /// empty input adds nothing.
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
    /// A disabled debugger always writes "false" and a delay of "0", whatever delay is configured.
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
