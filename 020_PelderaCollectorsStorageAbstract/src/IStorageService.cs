using Amazon.S3;
using Amazon.S3.Model;
using System.IO;
using System;

namespace Peldera.Collectors.Storage.Abstractions;

/// <summary>
/// General Blob Storage access
/// Can be implemented for other clouds, by now only AWS is implemented
/// For AWS make sure that the caller (ECS) has the right IAM role to the bucket
/// For local development make sure that the path has the right credentials
/// </summary>
public interface IStorageService
{
    /// <summary>
    /// At most listObjectsMaxKeys keys are requested per listing call.
    /// </summary>
    Task<IReadOnlyCollection<string>> GetDirectoriesListAsync(string relativePath, string bucketName,
        int listObjectsMaxKeys, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns only the content stream, while GetObjectAsync also carries the content length.
    /// </summary>
    Task<Stream> GetFileAsync(string relativePath, string bucketName, CancellationToken cancellationToken = default);

    Task<StorageObject> GetObjectAsync(string relativePath, string bucketName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Return true if a file exists, otherwise false.
    /// </summary>
    Task<bool> ExistAsync(string relativePath, string bucketName, CancellationToken cancellationToken = default);

    /// <summary>
    /// When overwrite is True we overwrite existing file otherwise we don't save file.
    /// When isPublic is True sets ACL for uploaded object to 'public-read', otherwise no ACL is set.
    /// </summary>
    Task UploadFileAsync(Stream content, string relativePath, string bucketName, bool overwrite = false,
        bool isPublic = false, List<Tag> customTags = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Overload that takes the content as a string rather than a stream.
    /// </summary>
    Task UploadObjectAsync(string data, string relativePath, string bucketName, bool overwrite = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Overload that takes the content as raw bytes; overwrite behaves as in UploadFileAsync.
    /// </summary>
    Task UploadObjectAsync(byte[] data, string relativePath, string bucketName, bool overwrite = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Copy file from source to destination. Make sure that the sdk permissions allow this otherwise Exception will be thrown.
    /// </summary>
    Task<bool> CopyFileAsync(string relativePath, string destRelativePath, string sourceBucketName,
        string destinationBucketName, bool overwrite = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// The returned flag reports whether the delete succeeded rather than throwing on every
    /// failure.
    /// </summary>
    Task<bool> DeleteFileAsync(string relativePath, string bucketName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Overload without a protocol argument; the protocol used is left to the implementation.
    /// </summary>
    Task<string> GenerateFileLinkAsync(string fileUrl, string bucketName, int validityPeriod, LinkType linkType,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Generic link generator.
    /// </summary>
    /// <param name="fileUrl">Path to file / key</param>
    /// <param name="bucketName">Name of bucket to get the file from</param>
    /// <param name="validityPeriod">Number of minutes that the url will be valid</param>
    /// <param name="linkType">Indicator of upload or download</param>
    /// <param name="cancellationToken"></param>
    /// <returns>Url to the file</returns>
    Task<string> GenerateFileLinkAsync(string fileUrl, string bucketName, int validityPeriod, LinkType linkType, Protocol protocol,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Maps a URL to a storage path, so the same URL always gives the same cache key.
    /// </summary>
    string GenerateCachePathFromUri(Uri url);

    /// <summary>
    /// Reads object metadata through the Amazon S3 response type, tying callers to that SDK.
    /// </summary>
    Task<GetObjectMetadataResponse> GetObjectMetadataAsync(string relativePath, string bucketName, CancellationToken cancellationToken = default);
}
