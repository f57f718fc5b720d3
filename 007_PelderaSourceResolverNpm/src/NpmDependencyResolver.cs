using Autofac.Features.Indexed;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Npm.Services;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Npm;

/// <summary>
/// Resolves one package.json into its full tree through npm. Lock files are listed with plain
/// options and are resolved through the package.json beside them.
/// </summary>
public sealed class NpmDependencyResolver : IDependencyResolver
{
    /// <summary>
    /// This is shared resolution state; Resolve resets it, fills it and ends it for each manifest.
    /// </summary>
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly INpmCommandExecutor _npmCommandExecutor;
    /// <summary>
    /// Keyed by service class name: NpmService does the full resolution, and
    /// NpmPartialResultFallbackService builds the manifest-only fallback.
    /// </summary>
    private readonly IIndex<string, INpmService> _npmServices;
    /// <summary>
    /// Keyed by provider class name; Resolve picks one by npm's major version.
    /// </summary>
    private readonly IIndex<string, INpmCommandProvider> _npmCommandProviders;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;
    private readonly IScanArguments _scanArguments;

    public NpmDependencyResolver(
        IDependencyResolutionService dependencyResolutionService,
        INpmCommandExecutor npmCommandExecutor,
        IIndex<string, INpmService> npmServices,
        IIndex<string, INpmCommandProvider> npmCommandProviders,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem,
        IScanArgumentsProvider scanArgumentsProvider)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _npmCommandExecutor = npmCommandExecutor;
        _npmServices = npmServices;
        _npmCommandProviders = npmCommandProviders;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
        // The scan arguments are read once here; their ShouldResolvePartialResults decides which
        // catch clause in Resolve handles a failure.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        // The whole resolution is timed per manifest file under the DependencyResolver flow and
        // the Npm module type.
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(resolveOptions, baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            nameof(ResolvingModuleType.Npm));
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        // Reset first, so nothing left from an earlier resolution on this service ends up in this
        // manifest's results.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Npm);
        // Options of any other type end with a NotFound status without npm ever being run.
        if (resolveOptions is not NpmResolveOptions options)
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.NotFound);
            return _dependencyResolutionService.EndDependencyResolution().ToArray();
        }

        // npm runs in the manifest's folder: base /repo with web/package.json gives /repo/web,
        // while a bare package.json has an empty directory name and so uses /repo itself.
        var workingDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(relativeFilePath) ?? string.Empty);
        // Throws PrerequisiteException when npm does not run; the caller reports it.
        var npmVersion = await _npmCommandExecutor.NpmVersion("npm");
        // Major 6 or lower picks Npm6CommandProvider and anything higher picks
        // Npm7CommandProvider, so 6.14.4 gives Npm6 and 8.1.0 gives Npm7. The version query sits
        // outside the try, so its failure is not turned into a status here.
        var commandProvider = _npmCommandProviders[npmVersion.Major <= 6 ? nameof(Npm6CommandProvider) : nameof(Npm7CommandProvider)];
        try
        {
            await _npmServices[nameof(NpmService)].ResolveDependencies(_dependencyResolutionService, workingDirectory, options, commandProvider);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        }
        catch (Exception e) when (_scanArguments.ShouldResolvePartialResults)
        {
            // Reached only when the scan allows partial results; the warning keeps the original
            // error before the fallback adds the manifest's declared dependencies.
            _logger.Warning(e.Message, e);
            // An exception thrown by the fallback is not caught by the following catch clause and
            // leaves this method.
            await _npmServices[nameof(NpmPartialResultFallbackService)].ResolveDependencies(_dependencyResolutionService, workingDirectory, options, commandProvider);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PartialSuccess);
            _dependencyResolutionService.SetMessage($"{nameof(NpmDependencyResolver)} failed - {e.Message}");
        }
        catch (Exception e)
        {
            // Without partial results, the error only sets the FailedResolution status and
            // message; the method still returns the ended results instead of throwing.
            _logger.Warning(e.Message, e);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedResolution);
            _dependencyResolutionService.SetMessage($"{nameof(NpmDependencyResolver)} failed - {e.Message}");
        }

        // Ending the resolution yields the results, and ToArray materialises the sequence at this
        // point.
        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }
}
