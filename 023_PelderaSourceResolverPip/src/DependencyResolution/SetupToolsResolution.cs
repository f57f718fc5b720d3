/*
 * Resolves one setup.py or pyproject.toml end to end. It creates a venv under the temporary files
 * path, installs pipdeptree, installs the project with pip's JSON report, then prints pipdeptree's
 * graph and parses it. The report's requested item supplies requires_dist, whose normalized names
 * form the direct set that limits what the graph parser keeps. Outcomes are written to
 * dependencyResolutionService rather than thrown: FullResults on success, the exception's own
 * status for PackageManagerException, and FailedResolution for anything else.
 */
using Newtonsoft.Json.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.Pip.Parsers;
using IFileSystem = System.IO.Abstractions.IFileSystem;

namespace Peldera.SourceResolver.Pip.DependencyResolution;

/// <summary>
/// Resolves a setup.py or pyproject.toml by installing the project into a throwaway virtual environment; the
/// project's own requirements are the direct dependencies of the graph printed from that environment.
/// </summary>
internal sealed class SetupToolsResolution : IPipResolutionService
{
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IPipOutputGraphParser _outputGraphParser;
    private readonly IPipRequirementsParser _requirementsParser;
    private readonly IScanArguments _scanArguments;
    private readonly IProxyBuilder _proxyBuilder;
    private readonly string _temporaryFilesPath;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;

    public SetupToolsResolution(IOperatingSystemProvider operatingSystemProvider, IProjectContextProvider projectContextProvider,
        IPipRequirementsParser requirementsParser, IPipOutputGraphParser outputGraphParser, IProxyBuilder proxyBuilder,
        IExtendedLogger logger, IFileSystem fileSystem)
    {
        var projectContext = projectContextProvider.GetProjectContext();
        _temporaryFilesPath = projectContext.TemporaryFilesPath;
        _scanArguments = projectContext.ScanArguments;
        _operatingSystemProvider = operatingSystemProvider;
        _requirementsParser = requirementsParser;
        _outputGraphParser = outputGraphParser;
        _proxyBuilder = proxyBuilder;
        _logger = logger;
        _fileSystem = fileSystem;
    }

    public async Task ResolveDependencies(IDependencyResolutionService dependencyResolutionService,
        IPipCommandExecutor commandExecutor, string baseDirectory, string manifestFilePath)
    {
        // A null executor means no interpreter was found, so only the message is recorded and no
        // status is set.
        if (commandExecutor == null)
        {
            dependencyResolutionService.SetMessage("No Pip package manager is installed");
            _logger.Error("No Pip package manager is installed");
            return;
        }

        var proxy = _proxyBuilder.GetProxy(_scanArguments.Proxies);
        // Without a proxy, env stays null and Run substitutes an empty dictionary.
        var proxyEnvVars = string.IsNullOrEmpty(proxy) ? null : new Dictionary<string, string> { { "https_proxy", proxy } };
        // A new GUID folder per run keeps repeated or concurrent resolutions from sharing a venv.
        var venvPath = _fileSystem.Path.Combine(_temporaryFilesPath, Guid.NewGuid().ToString());
        // For /work/app/setup.py this gives /work/app, which pip installs as the project.
        // GetDirectoryName returns null for a root path, hence the fallback.
        var projectDirectory = _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? baseDirectory;
        // When no Pip arguments are configured, pipAdditionalParameters stays null and
        // interpolates into the command as an empty string.
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.Pip, out var pipAdditionalParameters);
        DisposableFolder? envFolder = null;
        try
        {
            // The folder is created inside try so that finally disposes it even when a later step
            // throws.
            envFolder = new DisposableFolder(venvPath, _logger, _operatingSystemProvider, _fileSystem);
            await commandExecutor.CreateVirtualEnv(venvPath, projectDirectory);
            await commandExecutor.InstallPipDependencyTreeModule(proxyEnvVars, venvPath, baseDirectory);
            var report = await commandExecutor.InstallProject(proxyEnvVars, pipAdditionalParameters!, projectDirectory, venvPath);
            // pip's report names what it installed; the project is the requested item.
            var project = JObject.Parse(report.Output)["install"]!.First(item => (bool)item["requested"]!);
            // A project with no requires_dist gives an empty array, so nothing counts as direct
            // and the parser adds no packages.
            var requirements = project["metadata"]!["requires_dist"]?.Values<string>().ToArray() ?? [];

            var graph = await commandExecutor.GenerateDependencyGraph(venvPath, baseDirectory, proxyEnvVars);
            // Only names found in both the direct set and the graph are added, followed by
            // whatever they transitively require.
            _outputGraphParser.Parse(dependencyResolutionService, _requirementsParser.ParsePackagesNames(requirements).ToHashSet(),
                null, graph.Output);
            dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        }
        catch (PackageManagerException ex)
        {
            ex.Log(_logger);
            dependencyResolutionService.SetDependencyResolverStatus(ex.Status);
            dependencyResolutionService.SetMessage("Pip package manager failed - " + ex.Message);
        }
        catch (Exception ex)
        {
            // Anything else, such as malformed report JSON, is logged as a warning and reported as
            // FailedResolution with its message.
            _logger.Warning("SetupToolsResolution failed.", ex);
            dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedResolution);
            dependencyResolutionService.SetMessage("Pip package manager failed - " + ex.Message);
        }
        finally
        {
            // Disposal runs only when the folder object was actually created.
            envFolder?.Dispose();
        }
    }
}
