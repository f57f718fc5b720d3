/*
 * Reports the CocoaPods execution environment when at least one of the given relative paths has
 * the file name Podfile or Podfile.lock, compared case-insensitively, and reports none otherwise.
 * Any stops at the first match, and the environment is logged once per call however many manifests
 * exist.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.CocoaPods;

[ExcludeFromCodeCoverage]
internal sealed class CocoaPodsExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public CocoaPodsExecutionEnvironmentAnalyzer(
        IFileSystem fileSystem,
        IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        if (GetManifestFiles(relativeFilePaths).Any())
        {
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.CocoaPods);
            return Task.FromResult(ExecutionEnvironment.CocoaPods.ToSingleItemArray()
                .AsEnumerable());
        }

        // An empty sequence, not null, signals that CocoaPods is not needed for this scan.
        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }
    
    /// <summary>
    /// Only the file name is compared, so "ios/App/Podfile" matches while "MyPodfile" or
    /// "Podfile.json" do not.
    /// </summary>
    private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase(Constants.ManifestFileName) || _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase(Constants.LockFileName));
    }
}
