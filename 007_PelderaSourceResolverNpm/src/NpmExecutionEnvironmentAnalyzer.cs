/*
 * Decides whether the npm 7 execution environment is needed for a set of scanned files. Manifests
 * named package.json are taken shortest path first. A group inside a Unity packages folder is
 * dropped, and so is any manifest whose folder has yarn.lock but no npm lock file. The first
 * manifest left is logged and Npm7 is returned as the only environment, so later manifests are
 * never checked; if none is left the result is empty.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Npm;

[ExcludeFromCodeCoverage]
internal sealed class NpmExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private const string UnityManifestFileName = "manifest.json";
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public NpmExecutionEnvironmentAnalyzer(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // Shortest path first puts a parent folder's manifest before any manifest nested under it,
        // since a deeper path is always longer.
        var orderedPackageJsons = relativeFilePaths
            .Where<string>(path => _fileSystem.Path.GetFileName(path).ToLower().EqualsIgnoreCase("package.json"))
            .OrderBy(s => s.Length)
            .ToList();

        while (orderedPackageJsons.Count != 0)
        {
            var json = orderedPackageJsons.First();
            var jsonDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(json) ?? string.Empty);

            // Removes every manifest whose grandparent folder starts with this one's, this
            // manifest included, so the loop always advances. Example: for
            // Packages/foo/package.json the grandparent is Packages, so everything under Packages
            // goes.
            if (ExistsUnityManifestOnParentFolder(jsonDirectory))
            {
                var samePackageLockFolder = orderedPackageJsons
                    .Where(s => GetGrandParent(s).StartsWith(GetGrandParent(json)))
                    .ToList();
                foreach (var relatedJson in samePackageLockFolder)
                {
                    orderedPackageJsons.Remove(relatedJson);
                }
                continue;
            }

            var fullFilePath = _fileSystem.Path.Combine(baseDirectory, json);
            if (!ShouldResolveFile(fullFilePath))
            {
                orderedPackageJsons.Remove(json);
                continue;
            }

            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Npm7);
            return Task.FromResult(ExecutionEnvironment.Npm7.ToSingleItemArray());
        }

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    /// <summary>
    /// Two directory levels up; a missing level yields an empty string rather than null.
    /// </summary>
    private string GetGrandParent(string path)
    {
        return _fileSystem.Path.GetDirectoryName( _fileSystem.Path.GetDirectoryName(path) ?? string.Empty) ?? string.Empty;
    }

    private bool ExistsUnityManifestOnParentFolder(string pathDirectory)
    {
        var pathParentFolder = _fileSystem.Path.GetDirectoryName(pathDirectory) ?? string.Empty;

        return _fileSystem.Path.GetFileName(pathParentFolder).EqualsIgnoreCase("packages")
               && _fileSystem.File.Exists(_fileSystem.Path.Combine(pathParentFolder, UnityManifestFileName));
    }

    /// <summary>
    /// False only when yarn.lock sits beside the manifest and neither package-lock.json nor
    /// npm-shrinkwrap.json does.
    /// </summary>
    private bool ShouldResolveFile(string fullFilePath)
    {
        return _fileSystem.DoesFileExistInSameFolder(fullFilePath, "package-lock.json")
               || _fileSystem.DoesFileExistInSameFolder(fullFilePath, "npm-shrinkwrap.json")
               || !_fileSystem.DoesFileExistInSameFolder(fullFilePath, "yarn.lock");
    }
}
