/*
 * Builds one dependency resolution configuration by running a selected set of analyzers over the
 * given files and folding their outputs together, and also gathers every configured file pattern
 * into one scan pattern. The constructor reads the scan arguments once and copies the injected
 * analyzers and configurations into lists. Analyzers run one after another, and each output is
 * merged into an accumulator where entries already decided by earlier analyzers take precedence.
 * An analyzer that throws is logged and skipped.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using MoreLinq.Extensions;

namespace Peldera.SourceResolver.DependenciesResolution;

public sealed class DependencyResolutionConfigurationManager : IDependencyResolutionConfigurationManager
{
    private readonly IExtendedLogger _logger;
    private readonly IReadOnlyCollection<IResolveOptionsAnalyzer> _resolverConfigAnalyzers;
    private readonly IReadOnlyCollection<IResolutionConfiguration> _dependencyResolutionConfigurations;
    private readonly IScanArguments _scanArguments;

    public DependencyResolutionConfigurationManager(IScanArgumentsProvider scanArgumentsProvider,
        IEnumerable<IResolveOptionsAnalyzer> resolverConfigAnalyzers,
        IEnumerable<IResolutionConfiguration> dependencyResolutionConfigurations,
        IExtendedLogger logger)
    {
        // Read once here, so later changes to the scan arguments are not seen by
        // GetResolvingOptions.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _logger = logger;
        // Materialized so the analyzer order is fixed, which matters because earlier analyzers win
        // merge conflicts.
        _resolverConfigAnalyzers = resolverConfigAnalyzers.ToList();
        _dependencyResolutionConfigurations = dependencyResolutionConfigurations.ToList();
    }

    public Task<DependencyResolutionConfiguration> GenerateDependencyResolutionConfiguration(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory)
    {
        return GetResolvingOptions(relativeFilePaths, baseDirectory);
    }

    public ScanFilePattern GetAllResolverRequiredFilesPattern()
    {
        var resolverRequiredFiles = new ScanFilePattern();

        // ForEach is the MoreLinq extension, and patterns from all configurations accumulate into
        // one ScanFilePattern in list order.
        _dependencyResolutionConfigurations.ForEach(c =>
        {
            resolverRequiredFiles.AppendPatterns(c.SupportedFilePatterns);
        });

        return resolverRequiredFiles;
    }


    private async Task<DependencyResolutionConfiguration> GetResolvingOptions(
        IReadOnlyCollection<string> relativeFilePaths, string baseDirectory)
    {
        var result = new DependencyResolutionConfiguration();

        // Quick mode runs only analyzers flagged as quick, and full mode runs only the others. If
        // none match, the empty configuration is returned.
        var defaultAnalyzers = _resolverConfigAnalyzers.Where(x => x.IsQuickAnalyzer == _scanArguments.UseQuickAnalysis);

        foreach (var resolverConfigAnalyzer in defaultAnalyzers)
        {
            try
            {
                var resolutionConfiguration = await resolverConfigAnalyzer.GenerateResolveOptions(relativeFilePaths, baseDirectory);
                // The merge runs only after the await succeeds, so a throwing analyzer contributes
                // nothing and earlier merges are kept.
                result = MergeDependencyResolutionConfiguration(result, resolutionConfiguration);
            }
            catch (Exception e)
            {
                _logger.Warning($"Could not analyze resolve options with analyzer: {resolverConfigAnalyzer.GetType()}", e);
            }
        }

        return result;
    }

    /// <summary>
    /// Mutates and returns the first argument. A file key that is already resolved or ignored there
    /// keeps its state. For example, if an earlier analyzer mapped package.json and a later one
    /// maps it again, the earlier mapping stays.
    /// </summary>
    private static DependencyResolutionConfiguration MergeDependencyResolutionConfiguration(
        DependencyResolutionConfiguration resolutionConfiguration,
        DependencyResolutionConfiguration defaultConfiguration)
    {
        var filenameTreeBuilderConfigurations = defaultConfiguration.FileResolveConfigurations
            .Where(fileResolveConfiguration => !resolutionConfiguration.FileResolveConfigurations.ContainsKey(fileResolveConfiguration.Key)
                                               && !resolutionConfiguration.IgnoreFiles.Contains(fileResolveConfiguration.Key));

        foreach (var filenameTreeBuilderConfiguration in filenameTreeBuilderConfigurations)
        {
            resolutionConfiguration.FileResolveConfigurations.Add(filenameTreeBuilderConfiguration.Key, filenameTreeBuilderConfiguration.Value);
        }

        // An ignore entry from the new output is dropped if that file already has a resolve
        // configuration, so an earlier resolve beats a later ignore.
        var filesToIgnore = defaultConfiguration.IgnoreFiles
            .Where(ignoreFile => !resolutionConfiguration.FileResolveConfigurations.ContainsKey(ignoreFile)
                                 && !resolutionConfiguration.IgnoreFiles.Contains(ignoreFile));

        foreach (var ignoreFile in filesToIgnore)
        {
            resolutionConfiguration.IgnoreFiles.Add(ignoreFile);
        }

        // Configuration files are appended, skipping any that are already present.
        var filesToExplode = defaultConfiguration.ConfigurationFiles.Where(configurationFile => !resolutionConfiguration.ConfigurationFiles.Contains(configurationFile));
        resolutionConfiguration.ConfigurationFiles.AddRange(filesToExplode);

        return resolutionConfiguration;
    }
}
