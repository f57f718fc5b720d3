/*
 * Turns a set of scanned files into one resolving configuration per manifest.
 * GetConfigurationsForManifestFiles asks the configuration manager for per-file resolve options
 * and marks each manifest as ignored if it matches an exclude pattern. It also merges the
 * manager's ignore and configuration files into an instance-level configuration that grows across
 * calls. GetConfigurationFiles reads back that accumulated list.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.DependenciesResolution;

public sealed class ResolutionConfigurationGenerator : IResolutionConfigurationGenerator
{
    private readonly IDependencyResolutionConfigurationManager _configurationManager;
    private readonly IProjectContext _context;
    private readonly IExtendedLogger _logger;

    /// <summary>
    /// Accumulates across every GetConfigurationsForManifestFiles call on this instance, and
    /// nothing here resets it.
    /// </summary>
    private readonly DependencyResolutionConfiguration _dependencyResolutionConfiguration =
        new DependencyResolutionConfiguration();

    public ResolutionConfigurationGenerator(IDependencyResolutionConfigurationManager configurationManager,
        IProjectContextProvider projectContextProvider,
        IExtendedLogger logger)
    {
        _context = projectContextProvider.GetProjectContext();
        _configurationManager = configurationManager;
        _logger = logger;
    }

    public async Task<IReadOnlyCollection<ManifestResolvingConfiguration>>
        GetConfigurationsForManifestFiles(IEnumerable<FileMetadata> files)
    {
        var (baseDirectory, scanArguments) = _context;

        if (!scanArguments.ShouldResolveDependenciesLocally)
        {
            // Returns an empty list without calling the manager and without logging the
            // no-manifests warning.
            return new List<ManifestResolvingConfiguration>();
        }

        var dependencyResolutionConfiguration = await _configurationManager.GenerateDependencyResolutionConfiguration(
            files.Select(f => f.RelativePath).ToImmutableList(),
            baseDirectory);
        _dependencyResolutionConfiguration.IgnoreFiles.AddRange(
            dependencyResolutionConfiguration.IgnoreFiles);
        // ConfigurationFiles is a List<string>, so AddRange keeps duplicates: a path returned by
        // two calls is listed twice.
        _dependencyResolutionConfiguration.ConfigurationFiles.AddRange(
            dependencyResolutionConfiguration.ConfigurationFiles);

        foreach (var keyValuePair in dependencyResolutionConfiguration.FileResolveConfigurations)
        {
            var (key, value) = keyValuePair;
            // TryAdd keeps the first options seen for a manifest, so a later call that returns the
            // same path does not overwrite them in the accumulated configuration.
            _dependencyResolutionConfiguration.FileResolveConfigurations.TryAdd(key, value);
        }

        var configurations = new List<ManifestResolvingConfiguration>();

        // The returned list is built from this call's result only, not from the accumulated
        // configuration.
        foreach (var (manifestFile, resolveOptions) in dependencyResolutionConfiguration.FileResolveConfigurations)
        {
            var config = new ManifestResolvingConfiguration(manifestFile, resolveOptions,
                scanArguments.ExcludePatterns?.IsMatchingAnyPattern(manifestFile) ?? false);
            configurations.Add(config);
        }

        if (configurations.Count == 0)
        {
            _logger.Warning("No manifest files were found to scan!");
        }


        return configurations;
    }

    public Task<List<string>> GetConfigurationFiles()
    {
        // Holds only what earlier GetConfigurationsForManifestFiles calls added, so it reflects
        // nothing until that method has run.
        return Task.FromResult(_dependencyResolutionConfiguration.ConfigurationFiles);
    }
}
