/*
 * Resolves a pip requirements file by building a throwaway virtual environment and reading its
 * installed dependency graph. ResolveDependencies creates a uniquely named folder under the
 * temporary files path, creates the venv there and installs helper modules. It then runs the
 * install strategies in ascending priority until one reports success. The graph output from the
 * executor, the winning result and the package names read from the requirements file are parsed
 * together, and the resolver status is set to partial or full results. Failures become a status
 * and message on the resolution service, and once created the venv folder is disposed on every
 * path.
 */
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.Pip.Models;
using Peldera.SourceResolver.Pip.Parsers;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Environment = System.Environment;
using IFileSystem = System.IO.Abstractions.IFileSystem;
using ILogger = Peldera.Logging.Abstractions.Interfaces.IExtendedLogger;
using InstallationResult = Peldera.SourceResolver.Pip.Models.InstallationResultDto;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using IDependencyResolutionService = Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder.IDependencyResolutionService;

namespace Peldera.SourceResolver.Pip.DependencyResolution;

internal sealed class RequirementsResolution : IPipResolutionService
{
    private readonly IEnumerable<IInstallPipDependenciesStrategy> _installPipDependenciesStrategies;
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IPipOutputGraphParser _outputGraphParser;
    private readonly IPipRequirementsParser _requirementsParser;
    private readonly CancellationTokenContext _cancellationToken;
    private readonly IScanArguments _scanArguments;
    private readonly IProxyBuilder _proxyBuilder;

    private readonly string _temporaryFilesPath;
    private readonly ILogger _logger;
    private readonly IFileSystem _fileSystem;

    public RequirementsResolution(
        IEnumerable<IInstallPipDependenciesStrategy> installPipDependenciesStrategies,
        ICancellationTokenProvider cancellationTokenProvider,
        IOperatingSystemProvider operatingSystemProvider,
        IProjectContextProvider projectContextProvider, IPipRequirementsParser requirementsParser,
        IPipOutputGraphParser outputGraphParser, IProxyBuilder proxyBuilder, ILogger logger, IFileSystem fileSystem)
    {
        var projectContext = projectContextProvider.GetProjectContext();
        _temporaryFilesPath = projectContext.TemporaryFilesPath;
        _scanArguments = projectContext.ScanArguments;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();

        _installPipDependenciesStrategies = installPipDependenciesStrategies;
        _operatingSystemProvider = operatingSystemProvider;
        _outputGraphParser = outputGraphParser;
        _requirementsParser = requirementsParser;
        _proxyBuilder = proxyBuilder;
        _fileSystem = fileSystem;

        _logger = logger;
    }

    public async Task ResolveDependencies(IDependencyResolutionService dependencyResolutionService,
        IPipCommandExecutor commandExecutor, string baseDirectory, string manifestFilePath)
    {
        // Without an executor nothing can run, so the service gets a message and no venv or folder
        // is created.
        if (commandExecutor == null)
        {
            dependencyResolutionService.SetMessage("No Pip package manager is installed");
            _logger.Error("No Pip package manager is installed");
            return;
        }

        var proxy = _proxyBuilder.GetProxy(_scanArguments.Proxies);

        // No proxy means null env vars; otherwise only https_proxy is set, and the same dictionary
        // is passed to every install command.
        var proxyEnvVars = string.IsNullOrEmpty(proxy)
            ? null
            : new Dictionary<string, string> {{"https_proxy", proxy}};

        // A fresh GUID per call gives each resolution its own venv folder under the temporary
        // path.
        var virtualEnvName = GenerateVirtualEnvName;
        var venvPath = _fileSystem.Path.Combine(_temporaryFilesPath, virtualEnvName);

        var requirementsFileDirectory =
            _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty);
        // Stays null if CreateEnvFolder throws, which the null-conditional Dispose in the finally
        // block allows for.
        DisposableFolder? envFolder = null;
        try
        {
            // The disposable folder is made before the venv command, so a folder the failed
            // command left behind is deleted too.
            envFolder = CreateEnvFolder(venvPath);
            await commandExecutor.CreateVirtualEnv(venvPath, requirementsFileDirectory);

            var installationResult =
                await TryToInstallDependencies(proxyEnvVars, commandExecutor, manifestFilePath, baseDirectory, venvPath);
            await ResolveGraphDependencies(dependencyResolutionService, installationResult, commandExecutor, manifestFilePath,
                baseDirectory, venvPath);
        }
        catch (PackageManagerException ex)
        {
            // A PackageManagerException carries its own status, which is passed to the service;
            // any other exception is reported as FailedResolution.
            ex.Log(_logger);
            dependencyResolutionService.SetDependencyResolverStatus(ex.Status);
            dependencyResolutionService.SetMessage("Pip package manager failed - " + ex.Message);
        }
        catch (Exception ex)
        {
            _logger.Warning("RequirementsResolution failed.", ex);
            dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedResolution);
            dependencyResolutionService.SetMessage("Pip package manager failed - " + ex.Message);
        }
        finally
        {
            envFolder?.Dispose();
        }
    }

    private async Task<InstallationResult> TryToInstallDependencies(IDictionary<string, string>? proxyEnvVars,
        IPipCommandExecutor commandExecutor, string requirementsFilePath, string baseDirectory, string venvPath)
    {
        await commandExecutor.InstallPipDependencyTreeModule(proxyEnvVars, venvPath, baseDirectory);
        await commandExecutor.InstallGraphvizModule(proxyEnvVars, venvPath, baseDirectory);

        // When there is no Pip entry, the value stays null and is passed on to the strategies as
        // it is.
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.Pip,
            out var pipAdditionalParameters);

        InstallationResult? lastResult = null;
        // The chain is lazy. Each element is a strategy's task and the predicate reads its Result,
        // so one strategy finishes before the next starts, and the chain stops at the first
        // success. For example, if the full-file strategy fails and partial results are enabled,
        // the one-by-one strategy runs next. lastResult always holds the most recent attempt.
        var installationResult = await _installPipDependenciesStrategies
            .OrderBy(x => x.Priority)
            .Where(strategy => strategy.CanInstall())
            .ToAsyncEnumerable()
            .Select(async strategy => lastResult =
                await strategy.TryInstall(venvPath, baseDirectory, requirementsFilePath,
                    pipAdditionalParameters!, commandExecutor, proxyEnvVars))
            .FirstOrDefaultAsync(installResult => installResult.Result.IsSuccess,
                _cancellationToken.ScanCombinedCancellationToken);

        // When no strategy succeeds, this rethrows the exception of the last strategy tried, if
        // any.
        if (installationResult == null && lastResult?.Exception != null)
        {
            throw lastResult.Exception;
        }

        // Hands back the successful strategy's result.
        return installationResult!.Result;
    }

    private async Task ResolveGraphDependencies(IDependencyResolutionService dependencyResolutionService,
        InstallationResult installationResult, IPipCommandExecutor pipCommandExecutor, string requirementsFilePath,
        string baseDirectory, string venvPath)
    {
        // The graph is taken from the venv after installation, so it reflects whatever the winning
        // strategy managed to install.
        var graphCommandResult =
            await pipCommandExecutor.GenerateDependencyGraph(venvPath, baseDirectory, null);
        // The names declared in the requirements file go to the parser alongside the potentially
        // private packages and the raw graph output.
        var requirementsDependencyNames = (await GetPackageNames(requirementsFilePath)).ToHashSet();
        _outputGraphParser.Parse(dependencyResolutionService, (ISet<string>)requirementsDependencyNames,
            installationResult.PotentialPrivate,
            graphCommandResult.Output);
        // IsPartialResult selects PartialSuccess; otherwise the status is FullResults.
        var status = installationResult.IsPartialResult
            ? DependencyResolverStatus.PartialSuccess
            : DependencyResolverStatus.FullResults;
        dependencyResolutionService.AddPotentialPrivatePackage(installationResult.PotentialPrivate);
        dependencyResolutionService.SetDependencyResolverStatus(status);
    }

    /// <summary>
    /// Re-reads the manifest from disk; the requirements parser handles these lines, not the
    /// one-by-one strategy's own line rules.
    /// </summary>
    private async Task<IEnumerable<string>> GetPackageNames(string requirementsFilePath)
    {
        var linesWithPackages =
            await _fileSystem.File.ReadAllLinesAsync(requirementsFilePath, _cancellationToken.ScanCombinedCancellationToken);
        return _requirementsParser.ParsePackagesNames(linesWithPackages);
    }

    private DisposableFolder CreateEnvFolder(string venvPath)
    {
        return new DisposableFolder(venvPath, _logger, _operatingSystemProvider, _fileSystem);
    }

    /// <summary>
    /// Each read of this property returns a new GUID string.
    /// </summary>
    private static string GenerateVirtualEnvName => Guid.NewGuid().ToString();
}
