/*
 * Locates a dependency-resolution results file under a project folder and loads it as a
 * SourceResolverResult. CheckIfItComesFromScaResolver hands the search to
 * SearchForSourceResolverResults. That method walks every file beneath the project path, keeps
 * those matching the results pattern, and deserializes one of them through the injected converter.
 * When a result is found, its package manager file paths are rewritten to forward slashes before
 * it is returned. Otherwise the caller receives null.
 */
using System.IO.Abstractions;
using System.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.ScaResolverResults
{
    public class ScaResolverChecker : IScaResolverChecker
    {
        private readonly IExtendedLogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly ICustomConverter _customConverter;

        public ScaResolverChecker(IFileSystem fileSystem, IExtendedLogger logger, ICustomConverter customConverter)
        {
            _logger = logger;
            _fileSystem = fileSystem;
            _customConverter = customConverter;
        }

        /// <summary>
        /// Returns null when no results file could be chosen, so callers can take null to mean that
        /// no earlier resolution output exists for this project.
        /// </summary>
        public async Task<SourceResolverResult> CheckIfItComesFromScaResolver(string projectPath)
        {
            var sourceResolverResult = await SearchForSourceResolverResults<SourceResolverResult>(
                projectPath,
                ".dormevia-results.json",
                ScaResolverConstants.DependencyResultsPattern);

            if (sourceResolverResult is null)
            {
                return null;
            }

            // Backslashes become the alternate separator, which is '/' on both Windows and Unix,
            // so a stored path such as src\web\package.json comes back as src/web/package.json; a
            // null path stays null through the ?. operator.
            foreach (var dependencyResolutionResult in sourceResolverResult.DependencyResolutionResults)
            {
                dependencyResolutionResult.PackageManagerFile =
                    dependencyResolutionResult.PackageManagerFile?.Replace('\\', System.IO.Path.AltDirectorySeparatorChar);
            }

            return sourceResolverResult;
        }

        /// <summary>
        /// Chooses by match count: zero matches leave the default value (null for reference types),
        /// exactly one match is deserialized directly, and several matches fall back to a file
        /// named resultsFileName directly inside projectPath.
        /// </summary>
        private async Task<T> SearchForSourceResolverResults<T>(string projectPath,
            string resultsFileName,
            ScanFilePattern resultsFilePattern)
        {
            const string takenRootMessage = "Taking {0} from root.";
            const string didntFindRootMessage = "Could not infer which {0} to use, attempting manifest resolution.";

            T scanResults = default;
            // Enumerates recursively through all subdirectories and filters with the pattern
            // object, so the whole tree is walked before the count is known.
            var results = _fileSystem.Directory.EnumerateFiles(projectPath, "*.*",
                    System.IO.SearchOption.AllDirectories)
                .Where(resultsFilePattern.IsMatchingAnyPattern)
                .ToList();

            switch (results.Count)
            {
                // With several candidates the root file is checked by name only, so it is read
                // even if the pattern would not have matched it; when it is absent, a warning is
                // logged and default is returned instead of picking one.
                case > 1:
                    _logger.Info($"Multiple {resultsFileName} found.");
                    //Attempt to take scan results from project root if exists
                    var projectRootScanResults = _fileSystem.Path.Combine(projectPath, resultsFileName);
                    if (_fileSystem.File.Exists(projectRootScanResults))
                    {
                        scanResults = await _customConverter.DeserializeFromJsonFile<T>(projectRootScanResults);
                        _logger.Info(string.Format(takenRootMessage, resultsFileName));
                    }
                    else
                    {
                        _logger.Warning(string.Format(didntFindRootMessage, resultsFileName));
                    }

                    break;
                case 1:
                    scanResults = await _customConverter.DeserializeFromJsonFile<T>(results.FirstOrDefault());
                    break;
            }

            return scanResults;
        }
    }
}
