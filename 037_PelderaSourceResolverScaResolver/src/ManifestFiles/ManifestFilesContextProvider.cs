/*
 * Collects manifest files during a scan. ManifestFilesRecorder wraps another IStoreScanFiles: for
 * each requested path that exists it reads the file text and hands it to the context provider,
 * then delegates the store call with the same arguments. The provider keeps one ManifestFile per
 * relative path and returns them sorted by path.
 */
using System.Collections.Concurrent;
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

namespace Peldera.SourceResolver.ScaResolver.ManifestFiles;

public sealed class ManifestFilesContextProvider : IManifestFilesContextProvider
{
    private readonly ConcurrentDictionary<string, ManifestFile> _manifests = new();

    /// <summary>
    /// Keyed by relative path, so storing the same path again replaces the earlier content instead
    /// of adding a duplicate.
    /// </summary>
    public void AddManifest(ManifestFile manifest) => _manifests[manifest.RelativePath] = manifest;

    public IReadOnlyCollection<ManifestFile> GetManifests() => _manifests.Values.OrderBy(m => m.RelativePath).ToList();
}

/// <summary>
/// Remembers every existing file a scan stores as one of its manifests, then stores it as before.
/// </summary>
public sealed class ManifestFilesRecorder(IStoreScanFiles storeScanFiles, IManifestFilesContextProvider manifestFilesContextProvider, IFileSystem fileSystem) : IStoreScanFiles
{
    /// <summary>
    /// Files are recorded before the wrapped store runs; paths that do not exist are skipped here
    /// but still passed on unchanged.
    /// </summary>
    public async Task Store(string workingDirectory, IScanArguments scanArguments, IEnumerable<string> filesRelativePaths)
    {
        foreach (var relativePath in filesRelativePaths)
        {
            var path = fileSystem.Path.Combine(workingDirectory, relativePath);
            if (fileSystem.File.Exists(path))
            {
                manifestFilesContextProvider.AddManifest(new ManifestFile(relativePath.Replace('\\', '/'), await fileSystem.File.ReadAllTextAsync(path)));
            }
        }

        await storeScanFiles.Store(workingDirectory, scanArguments, filesRelativePaths);
    }
}
