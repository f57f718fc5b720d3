/*
 * Turns the per-package-manager resolution results of one scan into a single SourceResolverResult.
 * AggregateResults filters each manifest's dependencies according to the scan arguments, flags or
 * clears test manifests, and merges entries that share a manifest path through the merge service.
 * ConstructSourceResolverResult then optionally builds an SBOM from those merged results and the
 * fingerprint files, and wraps everything with scan metadata taken from the project context.
 * Counters are sent to the results data collector per manifest and for the whole scan. The scan
 * fails with InvalidLanguageVersionException when every analyzed manifest was either ignored or
 * rejected for an unsupported language version.
 */
using System.Collections.Immutable;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.DependenciesResolution.SbomGeneration;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Extensions;
using MoreLinq;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.DependenciesResolution;

public sealed class ResolutionResultsAggregator : IResolutionResultsAggregator
{
    /// <summary>
    /// Read from the project context in the constructor; supplies the package name, version and
    /// type written into the scan metadata.
    /// </summary>
    private readonly IPrivateDependencyInfo _privateDependencyInfo;
    private readonly IResultsDataCollector _resultsDataCollector;
    private readonly IResolutionResultsMergeService _mergeService;
    private readonly IProjectContext _context;
    private readonly IExtendedLogger _logger;
    private readonly ISbomGenerator _sbomGenerator;

    public ResolutionResultsAggregator(
        IProjectContextProvider projectContextProvider,
        IResolutionResultsMergeService mergeService,
        IResultsDataCollector resultsDataCollector,
        IExtendedLogger logger,
        ISbomGenerator sbomGenerator)
    {
        // The project context is fetched once here and reused by every result this instance
        // builds.
        _context = projectContextProvider.GetProjectContext();
        _privateDependencyInfo = _context.PrivateDependencyInfo;
        _mergeService = mergeService;
        _resultsDataCollector = resultsDataCollector;
        _logger = logger;
        _sbomGenerator = sbomGenerator;
    }

    public async Task<SourceResolverResult> BuildSourceResolverResult(
        DateTime startTime,
        IReadOnlyCollection<FileMetadata> analyzedFiles,
        ICollection<PackageManagerResolutionResults> packageManagerResolutionResults,
        bool deltaScan,
        Guid deltaScanReferenceScanId,
        bool deltaScanReferenceStored)
    {
        // Only reorders the arguments; all the work happens in ConstructSourceResolverResult.
        return await ConstructSourceResolverResult(analyzedFiles, packageManagerResolutionResults, startTime, deltaScan, deltaScanReferenceScanId, deltaScanReferenceStored);
    }

    private async Task<SourceResolverResult> ConstructSourceResolverResult(
        IReadOnlyCollection<FileMetadata> analyzedFiles,
        ICollection<PackageManagerResolutionResults> packageManagerResolutionResults,
        DateTime startTime,
        bool deltaScan,
        Guid deltaScanReferenceScanId,
        bool deltaScanReferenceStored)
    {
        // Deconstructs the context into the scanned path and the scan arguments.
        var (projectPath, scanArguments) = _context;
        // Aggregation runs first because the SBOM, the metadata and the dependency count all use
        // the filtered, merged results; it may throw before anything else is built.
        var dependencyResolutionResults = AggregateResults(packageManagerResolutionResults, scanArguments);
        SbomResult? sbomResult = null;
        if (scanArguments.EnableSbomFirst)
        {
            // Only fingerprint files go to the SBOM generator, the same filter used for
            // AnalyzedFiles below.
            var fingerprints = analyzedFiles.Where(file => file.IsFingerprint).ToArray();
            sbomResult = await _sbomGenerator.GenerateSbom(dependencyResolutionResults, fingerprints, scanArguments.ScanId);
        }

        // EndTime is taken here, after aggregation and SBOM generation, so both count toward the
        // recorded scan duration.
        var sourceResolverResult = new SourceResolverResult
        {
            ScanMetadata = new ScanMetadata
            {
                StartTime = startTime,
                EndTime = DateTime.UtcNow,
                ScanPath = projectPath,
                ScanArguments = (ScanArguments)scanArguments,
                PackageName = _privateDependencyInfo.PrivateDependencyName,
                PackageVersion = _privateDependencyInfo.PrivateDependencyVersion,
                PackageType = _privateDependencyInfo.PrivateDependencyType,
                DeltaScan = deltaScan,
                DeltaScanReferenceScanId = deltaScanReferenceScanId,
                DeltaScanReferenceScanIdStored = deltaScanReferenceStored,
            },
            AnalyzedFiles = analyzedFiles.Where(f => f.IsFingerprint).ToImmutableList(),
            DependencyResolutionResults = dependencyResolutionResults,
            SbomResult = sbomResult
        };

        // Collect the number of dependencies found
        var numDeps = sourceResolverResult.DependencyResolutionResults
            .Select(r => r.GetDependenciesCount())
            .Sum();
        // The count is summed over merged results, so a manifest path resolved by two methods
        // contributes only its merged dependency list.
        _resultsDataCollector.CollectSimpleCounter("DepsFound", numDeps);

        // The message text reports analyzedFiles.Count (all files), while the structured data
        // reports only the fingerprint files kept in the result.
        _logger.FinishMessage("project scan", nameof(ConstructSourceResolverResult),
            $"[dependencies={numDeps}, files analyzed={analyzedFiles.Count}]",
            new
            {
                ProjectPath = projectPath,
                ScanArguments = scanArguments,
                NumberDependenciesFound = numDeps,
                NumberAnalyzedFiles = sourceResolverResult.AnalyzedFiles.Count
            });
        return sourceResolverResult;
    }

    /*
     * In case a manifest file have its dependencies resolved by two
     * different methodologies, we want to have the final list of dependencies as a combination of the dependencies
     * resolved from the two different methodologies.
     * For example, if manifestFileName had a list of dependencyA, dependencyB, the resolution methodA resolved dependencyB
     * and the resolution methodB resolved dependencyA, the final list of dependencies should be the combination of the dependencies
     * resolved from the two different methodologies: dependencyA, dependencyB
     */

    private IReadOnlyCollection<DependencyResolutionResult> AggregateResults(
        IEnumerable<PackageManagerResolutionResults> results,
        IScanArguments scanArguments)
    {
        //1st phase - aggregate the resolved dependencies per manifest file
        var aggregatedResults = new Dictionary<string, DependencyResolutionResult>();
        // Counts every resolution result seen, including repeats for the same path, so it can
        // exceed the number of distinct manifest files.
        var analyzedFilesCount = 0;
        var ignoredFiles = 0;
        // Counts results with at least one dependency left after filtering.
        var manifestFilesWithResults = 0;
        // Counts results rejected because the installed language version is unsupported; used for
        // the failure check after the loop.
        var numManifestFilesWithWrongLanguages = 0;
        foreach (var result in results)
        {
            // Results with nothing to do are skipped entirely and add to none of the counters.
            if (result.HadNothingToDo)
            {
                continue;
            }

            // A null list of results is treated as empty.
            foreach (var dependencyResolutionResult in result.DependencyResolutionResult.EmptyIfNull())
            {
                analyzedFilesCount++;

                //Filter dev/test/provided
                if (scanArguments.IgnoreDevDependencies)
                {
                    // Filtering changes the result objects in place, so the counters, merging and
                    // metrics below all see the filtered dependencies.
                    dependencyResolutionResult.RemoveAllDependencies(d => d.IsDevelopment);
                }

                if (scanArguments.IgnoreProvidedDependencies)
                {
                    // A provided dependency survives only when the same name and version also
                    // appears as a non-provided entry; for example, provided lib 1.0 stays if a
                    // non-provided lib 1.0 exists, while a provided lib 2.0 with no such twin is
                    // removed.
                    var productionPackages = dependencyResolutionResult.GetDependencies().Where(d => !d.IsProvidedDependency)
                        .Select(d => (d.Id.Name, d.Id.Version)).ToHashSet();

                    dependencyResolutionResult.RemoveAllDependencies(d => d.IsProvidedDependency && !productionPackages.Contains((d.Id.Name, d.Id.Version)));
                }

                // A manifest whose path has a word beginning with "test", in a directory or file
                // name, is treated as a test manifest.
                if (DependencyResolvingService.IsTestManifest(dependencyResolutionResult.PackageManagerFile))
                {
                    // Test manifests either lose all their dependencies or keep them with every
                    // dependency marked as a test dependency.
                    if (scanArguments.IgnoreTestDependencies)
                    {
                        dependencyResolutionResult.RemoveAllDependencies();
                    }
                    else
                    {
                        dependencyResolutionResult.GetDependencies().ForEach(d => d.IsTestDependency = true);
                    }
                }

                // Only a successful status with zero dependencies is worth a warning; failed or
                // ignored results with zero dependencies are logged as Info with their status.
                if (dependencyResolutionResult.DependencyResolverStatus is DependencyResolverStatus.FullResults or DependencyResolverStatus.PartialSuccess
                    && dependencyResolutionResult.GetDependenciesCount() == 0)
                {
                    _logger.Warning($"Resolved 0 dependencies for manifest file [path={dependencyResolutionResult.PackageManagerFile}]", null, result);
                }
                else
                {
                    _logger.Info($"Resolved {dependencyResolutionResult.GetDependenciesCount()} dependencies for file {dependencyResolutionResult.PackageManagerFile}. " +
                                 $"[Status={dependencyResolutionResult.DependencyResolverStatus}]");
                }

                // Results are keyed by the exact PackageManagerFile string; the merge service
                // folds the new result into the stored one, and the merged result replaces it.
                if (aggregatedResults.TryGetValue(dependencyResolutionResult.PackageManagerFile, out var dependencyResolution))
                {
                    _logger.Warning($"Manifest File {dependencyResolutionResult.PackageManagerFile} already added.");
                    aggregatedResults[dependencyResolutionResult.PackageManagerFile] =
                        _mergeService.MergeDependencyResolution(dependencyResolution, dependencyResolutionResult);
                }
                else
                {
                    aggregatedResults.Add(dependencyResolutionResult.PackageManagerFile, dependencyResolutionResult);
                }

                // Metrics are recorded per incoming result, not per merged result, so a path
                // resolved twice reports its per-manifest counters twice.
                CollectMetricsForManifest(dependencyResolutionResult);

                if (dependencyResolutionResult.GetDependenciesCount() != 0)
                {
                    manifestFilesWithResults++;
                }

                if (dependencyResolutionResult.DependencyResolverStatus == DependencyResolverStatus.Ignored)
                {
                    ignoredFiles++;
                }

                // Both the status and this exact message text are needed for a result to count as
                // a language-version mismatch.
                if (dependencyResolutionResult.DependencyResolverStatus == DependencyResolverStatus.MismatchedLanguageVersions && 
                    dependencyResolutionResult.Message.Contains("language version installed is not supported for project:"))
                {
                    numManifestFilesWithWrongLanguages++;
                }
            }

        }

        _resultsDataCollector.CollectSimpleCounter("ManifestFilesFound", analyzedFilesCount);
        _resultsDataCollector.CollectSimpleCounter("ManifestFilesIgnored", ignoredFiles);
        _resultsDataCollector.CollectSimpleCounter("ManifestFilesWithResults", manifestFilesWithResults);
        // Derived: results that are neither ignored nor have dependencies; for example, 10 found,
        // 6 with results and 1 ignored gives 3.
        _resultsDataCollector.CollectSimpleCounter("ManifestFilesWithoutResults", analyzedFilesCount - manifestFilesWithResults - ignoredFiles);

        // Throws only when at least one mismatch exists and every analyzed result is ignored or
        // mismatched; for example, 5 found, 2 ignored and 3 mismatched throws, but one result with
        // any other status prevents it, and zero analyzed results never throws.
        if (numManifestFilesWithWrongLanguages > 0 && analyzedFilesCount == ignoredFiles + numManifestFilesWithWrongLanguages)
        {
            throw new InvalidLanguageVersionException("Failed to resolve all scanned manifest files because the required languages versions do not match the installed languages versions. Please check the languages versions configurations in your global/project settings.");
        }

        //2nd phase - return the 'distinct' values
        return aggregatedResults.Values;
    }

    // Collect metrics per dependency on each PackageManagerFile
    private void CollectMetricsForManifest(DependencyResolutionResult dependencyResolutionResult)
    {
        // Taken after filtering and test handling, so removed dependencies are not counted.
        var numDependenciesPerPackageManagerFile = dependencyResolutionResult.GetDependenciesCount();
        var directDependencies = 0;
        var devDependencies = 0;
        var pluginDependencies = 0;
        var testDependencies = 0;
        var providedDependencies = 0;
        var privateDependencies = 0;

        // The flags are checked independently, so one dependency can count in several categories
        // at once.
        dependencyResolutionResult.GetDependencies().ForEach(d =>
        {
            if (d.IsDirect)
            {
                directDependencies += 1;
            }

            if (d.IsDevelopment)
            {
                devDependencies += 1;
            }

            if (d.IsPluginDependency)
            {
                pluginDependencies += 1;
            }

            if (d.IsTestDependency)
            {
                testDependencies += 1;
            }

            if (d.IsProvidedDependency)
            {
                providedDependencies += 1;
            }

            if (d.PotentialPrivate)
            {
                privateDependencies += 1;
            }
        });
        // Everything that is not direct counts as transitive; for example, 12 dependencies with 4
        // direct gives 8.
        var transitiveDependencies = numDependenciesPerPackageManagerFile - directDependencies;

        // Status and module type are sent as their enum names.
        _resultsDataCollector.CollectResultStatusForManifestFile("ManifestFileResolverStatus",
            dependencyResolutionResult.PackageManagerFile,
            dependencyResolutionResult.DependencyResolverStatus.ToString(),
            dependencyResolutionResult.Message,
            dependencyResolutionResult.ResolvingModuleType.ToString()
        );

        // Every per-manifest counter is tagged with the manifest path and the resolving module
        // type.
        _resultsDataCollector.CollectCounterForManifestFile("DepsFromManifestFile", dependencyResolutionResult.PackageManagerFile, numDependenciesPerPackageManagerFile, dependencyResolutionResult.ResolvingModuleType.ToString());
        _resultsDataCollector.CollectCounterForManifestFile("DirectDepsFromManifestFile", dependencyResolutionResult.PackageManagerFile, directDependencies, dependencyResolutionResult.ResolvingModuleType.ToString());
        _resultsDataCollector.CollectCounterForManifestFile("TransitiveDepsFromManifestFile", dependencyResolutionResult.PackageManagerFile, transitiveDependencies, dependencyResolutionResult.ResolvingModuleType.ToString());
        _resultsDataCollector.CollectCounterForManifestFile("DevDepsFromManifestFile", dependencyResolutionResult.PackageManagerFile, devDependencies, dependencyResolutionResult.ResolvingModuleType.ToString());
        _resultsDataCollector.CollectCounterForManifestFile("PluginDepsFromManifestFile", dependencyResolutionResult.PackageManagerFile, pluginDependencies, dependencyResolutionResult.ResolvingModuleType.ToString());
        _resultsDataCollector.CollectCounterForManifestFile("TestDepsFromManifestFile", dependencyResolutionResult.PackageManagerFile, testDependencies, dependencyResolutionResult.ResolvingModuleType.ToString());
        _resultsDataCollector.CollectCounterForManifestFile("ProvidedDepsFromManifestFile", dependencyResolutionResult.PackageManagerFile, providedDependencies, dependencyResolutionResult.ResolvingModuleType.ToString());
        _resultsDataCollector.CollectCounterForManifestFile("PrivateDepsFromManifestFile", dependencyResolutionResult.PackageManagerFile, privateDependencies, dependencyResolutionResult.ResolvingModuleType.ToString());
    }
}
