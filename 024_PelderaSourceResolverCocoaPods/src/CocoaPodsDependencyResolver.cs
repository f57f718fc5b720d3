/*
 * Resolves one CocoaPods manifest into dependency results by driving a shared, stateful resolution
 * service. Resolve resets the service, tags it with the file and module type, and collects its
 * output with EndDependencyResolution. In between, it checks that the pod tool is available, takes
 * a Podfile.lock from the options or has the command executor produce one, then reads and parses
 * that lock file into nodes added to the service with their child links. Failures while producing
 * or parsing the lock are caught, logged and recorded as a FailedResolution status with a message;
 * an unavailable tool instead raises an exception.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CocoaPods.CommandExecutor;
using Peldera.SourceResolver.CocoaPods.Parser;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.CocoaPods;

public sealed class CocoaPodsDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly ICocoaPodsCommandExecutor _cocoaPodsCommandExecutor;
    private readonly IPodfileLockParser _podfileLockParser;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;
    public CocoaPodsDependencyResolver(
        IDependencyResolutionService dependencyResolutionService,
        ICocoaPodsCommandExecutor cocoaPodsCommandExecutor,
        IPodfileLockParser podfileLockParser,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _cocoaPodsCommandExecutor = cocoaPodsCommandExecutor;
        _podfileLockParser = podfileLockParser;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
    }
    
    /// <summary>
    /// The work in Resolve is timed under the "DependencyResolver" flow, tagged with the manifest
    /// path and "CocoaPods".
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => 
                Resolve(resolveOptions, baseDirectory, relativeFilePath), 
            "DependencyResolver",
            relativeFilePath, 
            "CocoaPods");       
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions,
        string baseDirectory, string relativeFilePath)
    {
        // Options of any other type or dependency type return a new result at once, before the
        // service is reset, so its state is left untouched.
        if (resolveOptions is not CocoaPodsResolveOptions options ||
            resolveOptions.DependencyType != DependencyType.CocoaPods)
        {
            _logger.Debug("This project should not be resolved by CocoaPods", null);
            return new DependencyResolutionResult().ToArray();
        }
        // These three calls must come before any status or dependency update, because
        // EndDependencyResolution reports whatever the service gathered since the reset.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.CocoaPods);
        // A Podfile.lock entry is reported as NotFound without running anything; only Podfile
        // entries are resolved, and their lock file arrives through the options.
        if (ShouldIgnoreFile(relativeFilePath))
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.NotFound);
            return _dependencyResolutionService.EndDependencyResolution().ToArray();
        }
        // The PrerequisiteException thrown here is not caught in this class, so it leaves Resolve
        // before EndDependencyResolution is called.
        await CheckIfAvailable();
        await GetResults(baseDirectory, relativeFilePath, options);
        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }

    private bool ShouldIgnoreFile(string fullFilePath) => _fileSystem.Path.GetFileName(fullFilePath).EqualsIgnoreCase(Constants.LockFileName);

    private async Task GetResults(string baseDirectory, string relativeFilePath, CocoaPodsResolveOptions resolveOptions)
    {
        // Stays empty when GeneratePodfile throws, which is how the parsing step below is skipped
        // after a failure.
        string podfileLockPath = string.Empty;
        try
        {
            podfileLockPath = await GeneratePodfile(baseDirectory, relativeFilePath, resolveOptions);
        }
        catch (Exception e)
        {
            _logger.Warning(e.Message, e);
            _dependencyResolutionService.SetDependencyResolverStatus(
                DependencyResolverStatus.FailedResolution);
            _dependencyResolutionService.SetMessage($"{nameof(CocoaPodsDependencyResolver)} failed - {e.Message}");
        }
        
        if (!string.IsNullOrEmpty(podfileLockPath))
        {
            PopulateDependencyResolutionService(podfileLockPath);
        }
    }

    /// <summary>
    /// Returns the lock file path and runs the pod tool only when the options carry no lock file.
    /// The manifest directory is baseDirectory joined with the directory part of the relative path;
    /// for a bare "Podfile" that part is empty, so the directory is baseDirectory itself.
    /// </summary>
    private async Task<string> GeneratePodfile(string baseDirectory, string relativeFilePath, CocoaPodsResolveOptions resolveOptions)
    {
        string manifestFileDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(relativeFilePath) ?? string.Empty);
        string lockPath;
        if (string.IsNullOrEmpty(resolveOptions.LockFile))
        {
            await _cocoaPodsCommandExecutor.GeneratePodfileLock(manifestFileDirectory);
            lockPath = _fileSystem.Path.Combine(manifestFileDirectory, Constants.LockFileName);
        }
        else
        {
            // Path.Combine returns its second argument when that argument is rooted, so an
            // absolute LockFile, as the options analyzer produces, is used as is.
            lockPath = _fileSystem.Path.Combine(baseDirectory, resolveOptions.LockFile);
        }

        return lockPath;
    }

    private async Task CheckIfAvailable()
    {
        if(!await _cocoaPodsCommandExecutor.IsCocoaPodsAvailable())
            throw new PrerequisiteException("CocoaPods is not available",
                ResolvingModuleType.CocoaPods, DependencyResolverStatus.RequirementsNotMet);     
    }

    /// <summary>
    /// FullResults is set only after reading, parsing and adding all succeed. Any exception turns
    /// the status into FailedResolution, and dependencies added before the throw stay in the
    /// service.
    /// </summary>
    private void PopulateDependencyResolutionService(string podfileLockPath)
    {
        try
        {
            var podfileLockContent = _fileSystem.ReadFile(podfileLockPath, _logger);
            var resolvedDependencies = _podfileLockParser.ParsePodfileLock(podfileLockContent);
            AddDependenciesToResolutionService(resolvedDependencies);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        }
        catch (Exception e)
        {
            _logger.Warning(e.Message, e);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedResolution);
            _dependencyResolutionService.SetMessage($"{nameof(CocoaPodsDependencyResolver)} failed - {e.Message}");
        }
    }

    /// <summary>
    /// Adds each parsed pod as a node, then links it to each child whose name is a key in the same
    /// dictionary. Keys and child names both use the parser's colon-joined form, and a child
    /// missing from the dictionary is skipped.
    /// </summary>
    private void AddDependenciesToResolutionService(IDictionary<string, ResolvedDependencyV2> resolvedDependencies)
    {
        foreach (var (_, resolvedDependency) in resolvedDependencies)
        {
            var children = resolvedDependency.Children;
            _dependencyResolutionService.AddDependency(resolvedDependency);
            children.ForEach(i =>
            {
                resolvedDependencies.TryGetValue(i.Name, out ResolvedDependencyV2 child);
                if (child != null)
                {
                    _dependencyResolutionService.AddChildDependency(resolvedDependency, child);       
                }
            });
        }
    }
}
