/*
 * Uploads manifest files from a working directory to the storage client registered under the
 * MANIFESTS key, but only in cloud mode and only when a non-blank storage path is given. Each
 * file's key is the storage path joined with its relative path. Files that are missing or fail to
 * upload are logged and skipped, so the remaining files are still attempted.
 */
using DormeVia.Storage.Abstractions;
using Autofac.Features.AttributeFilters;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

public sealed class StoreScanFiles : IStoreScanFiles
{
    private readonly IStorageClient _storageClient;
    private readonly ISourceResolverConfiguration _sourceResolverConfiguration;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly CancellationTokenContext _cancellationToken;

    public StoreScanFiles(
        IExtendedLogger logger,
        IFileSystem fileSystem,
        [KeyFilter("MANIFESTS")] IStorageClient storageClient,
        ISourceResolverConfiguration sourceResolverConfiguration,
        ICancellationTokenProvider cancellationTokenProvider
    )
    {
        _storageClient = storageClient;
        _sourceResolverConfiguration = sourceResolverConfiguration;
        _fileSystem = fileSystem;
        _logger = logger;
        // The scan cancellation token is fetched once here, and its combined token is passed to
        // every upload.
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task Store(string workingDirectory, IScanArguments scanArguments,
        IEnumerable<string> filesRelativePaths)
    {
        if (!_sourceResolverConfiguration.IsCloud)
            return;
        if (!filesRelativePaths.Any())
            return;

        Maybe<string> storagePath = string.IsNullOrWhiteSpace(scanArguments.StoragePath)
            ? Maybe<string>.None
            : Maybe<string>.Set(scanArguments.StoragePath);

        if (!storagePath.HasValue)
        {
            _logger.Error("Storage path does not have a value");
            return;
        }

        _logger.Debug("Uploading manifest files to: " + storagePath.Value);

        foreach (string fileRelativePath in filesRelativePaths)
        {
            try
            {
                string filePath = _fileSystem.Path.Combine(workingDirectory, fileRelativePath);

                if (!_fileSystem.File.Exists(filePath))
                {
                    _logger.Debug("File: " + fileRelativePath + " does not exist");
                    continue;
                }

                // Backslashes become slashes so the key uses one separator. Example: storage path
                // scans/7 and relative path src\package.json give scans/7/src/package.json.
                string key = _fileSystem.Path.Combine(storagePath.Value, fileRelativePath).Replace('\\', '/');

                // The stream is disposed after each upload finishes, so only one file is open at a
                // time.
                await using FileSystemStream fileStream = _fileSystem.File.OpenRead(filePath);

                await _storageClient.UploadStreamAsync(fileStream, key, null,
                    _cancellationToken.ScanCombinedCancellationToken);
            }
            catch (FileNotFoundException e)
            {
                _logger.Error("Could not find file " + fileRelativePath, e);
            }
            catch (Exception e)
            {
                // Any other failure affects only this file: it is logged and the loop moves on to
                // the next path.
                _logger.Error("Failed to upload file: " + fileRelativePath, e);
            }
        }
    }
}
