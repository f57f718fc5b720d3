/*
 * Stores a scan result in object storage as a zipped JSON file and reads it back. SaveResults
 * serializes the result into a temporary zip and uploads it under the scan id folder as
 * results.zip. It then gets a time-limited pre-signed download link and publishes a completed-scan
 * status carrying that link through the Redis publisher. CheckDependencyResolutionResults and
 * GetDependencyResolutionResults use the same key to test for the archive and to read it back,
 * keeping only the dependency resolution list from its JSON entry. Each storage call is retried
 * with exponential backoff up to the configured attempt count.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using DormeVia.Storage.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.ResultsManagement.Redis;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.ResultsManagement;

[ExcludeFromCodeCoverage]
public sealed class ResultsManager : IResultsManager
{
	private readonly IRedisCachePublisher _redisCachePublisher;
	private readonly IStorageClient _storageClient;
	private readonly IPreSignedUrlGenerator _preSignedUrlGenerator;
    private readonly IStorageConfig _storageConfig;
    private readonly ICustomConverter _customConverter;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Upper bound on tries per storage operation, counting the first one. With the default 5, a
    /// call that keeps failing sleeps 2, 4, 8 and 16 seconds between tries, 30 seconds in all,
    /// before giving up. A value of 1 or less allows a single try.
    /// </summary>
    private readonly int _maximumNumberOfAttempts;

    public ResultsManager(IRedisCachePublisher redisCachePublisher,
                          IStorageClient storageClient,
                          IPreSignedUrlGenerator preSignedUrlGenerator,
                          IStorageConfig storageConfig,
                          ICustomConverter customConverter,
                          IFileSystem fileSystem,
                          IExtendedLogger logger,
                          int maximumNumberOfAttempts = 5)
    {
        _redisCachePublisher = redisCachePublisher;
        _storageClient = storageClient;
        _preSignedUrlGenerator = preSignedUrlGenerator;
        _storageConfig = storageConfig;
        _customConverter = customConverter;
        _fileSystem = fileSystem;
        _logger = logger;
        _maximumNumberOfAttempts = maximumNumberOfAttempts;
    }

    #region Public methods

    /// <summary>
    /// The upload must finish before the status is published, because the event carries the link
    /// StoreResults returns. An upload that still fails after all retries throws, and no status is
    /// sent.
    /// </summary>
    public async Task SaveResults(SourceResolverResult scanResult, Guid scanId)
	{
        // Despite the name, this yields the path of a finished temporary zip file, which
        // StoreResults uploads and then deletes.
        var resultsBytes = await CreateResultsZipFileBytes(scanResult);
        var resultFileOrigin = await StoreResults(scanId, resultsBytes);
        
        _logger.Info($"Results uploaded to: {resultFileOrigin}");

        // ScanMetadata may be null; the delta flag and the reference scan id are then passed as
        // null.
        var scanCompletedEvent = SourceResolverCompletedEvent.Completed(scanId, scanResult.ScanMetadata?.DeltaScan, scanResult.ScanMetadata?.DeltaScanReferenceScanId);

        await _redisCachePublisher.UpdateScanStatus(scanId, resultFileOrigin, scanCompletedEvent);
    }

    public async Task<bool> CheckDependencyResolutionResults(Guid scanId)
    {
        // This is the same key StoreResults writes to: the scan id folder joined with results.zip
        // using the file system's separator.
        var directoryPathBucket = _fileSystem.Path.Combine(scanId.ToString(), "results.zip");

        _logger.Info($"Check if exist scan results from: {directoryPathBucket}");

        var attempt = 0;
        do
        {
            // Only a thrown exception leads to a retry; a plain false from ExistsAsync is returned
            // at once.
            try
            {
                var fileExists = await _storageClient.ExistsAsync(directoryPathBucket);
                return fileExists;
            }
            catch (Exception ex)
            {
                attempt++;
                if (attempt >= _maximumNumberOfAttempts)
                {
                    // After the last failed try the exception is logged as a warning and reported
                    // as "not found" instead of being thrown.
                    _logger.Warning($"Failed to find results file", ex);
                    return false;
                }
            }

            await Task.Delay((int)(Math.Pow(2, attempt) * 1000)); // Exponential backoff
        } while (attempt < _maximumNumberOfAttempts);

        _logger.Error($"Could not find results file from: {directoryPathBucket}. If you're seeing this log, we've an issue on our retry logic.");

        return false;
    }

    public async Task<IReadOnlyCollection<DependencyResolutionResult>?> GetDependencyResolutionResults(Guid scanId)
    {
        var directoryPathBucket = _fileSystem.Path.Combine(scanId.ToString(), "results.zip");

        _logger.Info($"Getting scan results from: {directoryPathBucket}");

        var attempt = 0;
        do
        {
            try
            {
                await using var resultFileStream = await _storageClient.GetObjectAsync(directoryPathBucket);
                // A zero-length object counts as "no results" and returns null without a retry.
                // Any other stream is opened as a zip for reading.
                if (resultFileStream.Length > 0)
                {
                    using var archive = new ZipArchive(resultFileStream, ZipArchiveMode.Read);
                    // The entry is matched by name suffix, case-insensitive, which covers the
                    // ".dormevia-results.json" name written by CreateResultsZipFileBytes.
                    var resultFile = archive.Entries.FirstOrDefault(e => e.FullName.EndsWith(".dormevia-results.json", StringComparison.OrdinalIgnoreCase));
                    // An archive without the results entry also yields null rather than an error.
                    if (resultFile == null)
                    {
                        return null;
                    }

                    await using var jsonContentStream = resultFile.Open();
                    // The JSON is read into the private Results shape, and only its dependency
                    // list is handed back.
                    var scanResult = _customConverter.DeserializeFromStream<Results>(jsonContentStream);

                    return scanResult.DependencyResolutionResults;
                }
                else
                {
                    _logger.Debug($"The results file has no value");
                    return null;
                }
            }
            catch(Exception ex)
            {
                attempt++;
                if (attempt >= _maximumNumberOfAttempts)
                {
                    _logger.Warning($"Failed to get results file", ex);
                    // Unlike the existence check, a read that keeps failing rethrows the last
                    // exception to the caller.
                    throw;
                }
            }

            await Task.Delay((int)(Math.Pow(2, attempt) * 1000)); // Exponential backoff
        } while (attempt < _maximumNumberOfAttempts);

        _logger.Error($"Could not get results file from: {directoryPathBucket}. If you're seeing this log, we've an issue on our retry logic.");

        return null;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// GetTempFileName returns a rooted path to a new empty file, so Combine yields that path
    /// unchanged. The using declarations dispose the archive and then the file stream when the
    /// method ends. This completes the zip on disk before the path reaches StoreResults. The
    /// archive's only entry, ".dormevia-results.json", holds the serialized result.
    /// </summary>
    private async Task<string> CreateResultsZipFileBytes(SourceResolverResult scanResult)
    {
        var resultZipPath = _fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), _fileSystem.Path.GetTempFileName());
        await using var fileStream = _fileSystem.File.OpenWrite(resultZipPath);
        using var archive = new ZipArchive(fileStream, ZipArchiveMode.Create);
        var newFile = archive.CreateEntry($".dormevia-results.json", CompressionLevel.Optimal);
        await _customConverter.SerializeToStream(scanResult, newFile.Open());

        return resultZipPath;
    }

    /// <summary>
    /// Uploads the file, then asks for a download link valid for the configured number of minutes
    /// and returns its absolute URI. A failure in either step restarts from the upload on the next
    /// try. After the last failure the temp file is removed, a failure to remove it is only logged,
    /// and the upload error is rethrown.
    /// </summary>
    private async Task<string> StoreResults(Guid scanId, string resultFilePath)
    {
        var directoryPathBucket = _fileSystem.Path.Combine(scanId.ToString(), "results.zip");

        _logger.Info($"Uploading scan results to: {directoryPathBucket}");

        var attempt = 0;
        do
        {
            try
            {
                await _storageClient.UploadFileAsync(resultFilePath, directoryPathBucket);
                var downloadUrl = await _preSignedUrlGenerator.GenerateDownloadUrlAsync(directoryPathBucket, TimeSpan.FromMinutes(_storageConfig.UrlValidityPeriodInMinutes));
                // The temp file is deleted only once the link is made, so a retry after a failed
                // link still has the file to upload.
                _fileSystem.File.Delete(resultFilePath);

                return downloadUrl.AbsoluteUri;
            }
            catch (Exception ex)
            {
                attempt++;
                if (attempt >= _maximumNumberOfAttempts)
                {
                    _logger.Error($"Could not upload results file.", ex, new { directoryPathBucket, attempt });
                    try
                    {
                        _fileSystem.File.Delete(resultFilePath);
                    }
                    catch (Exception exRemove)
                    {
                        _logger.Error($"Could not delete temporary results file.", exRemove, new { resultFilePath });
                    }
                    throw;
                }

                // Earlier failures are logged as warnings and fall through to the backoff delay
                // before the next try.
                _logger.Warning($"Failed to upload results file. Will retry", ex);
            }

            await Task.Delay((int)(Math.Pow(2, attempt) * 1000)); // Exponential backoff
        } while (attempt < _maximumNumberOfAttempts);

        _logger.Error($"Could not upload results file to: {directoryPathBucket}. If you're seeing this log, we've an issue on our retry logic.");
        return string.Empty;
    }

    /// <summary>
    /// Read-side shape of the results JSON. It declares only the dependency resolution list, which
    /// is all GetDependencyResolutionResults returns.
    /// </summary>
    private readonly record struct Results(IReadOnlyCollection<DependencyResolutionResult> DependencyResolutionResults);

    #endregion
}
