namespace DormeVia.Storage.Abstractions;

/// <summary>
/// Keys are relative paths; the copy below overwrites an existing destination by default, matching
/// UploadOptions.Overwrite.
/// </summary>
public interface IStorageClient
{
    /// <summary>
    /// Copies an object from one key to another.
    /// </summary>
    Task CopyObjectAsync(
        string relativePath,
        string destRelativePath,
        bool overwrite = true,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes an object with a given relative path.
    /// </summary>
    Task DeleteObjectAsync(
        string relativePath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes multiple objects in a provider-specific batch API when the S3 path uses an S3 bucket.
    /// </summary>
    Task DeleteObjectsAsync(
        IReadOnlyCollection<string> storageKeys,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// No summary: callers should run this before the first write when the bucket might be missing.
    /// </summary>
    Task EnsureBucketExistsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets list of object keys (relative paths) with a given name prefix.
    /// Example: "csv/project/" or "csv/project/scan/".
    /// If <paramref name="recursive"/> is false, only direct "children" are returned (delimiter-based).
    /// </summary>
    Task<IReadOnlyCollection<string>> ListObjectsWithPrefixAsync(
        string prefix,
        bool recursive = true,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Streams relative object paths (keys) under a prefix.
    /// Results are fetched lazily page-by-page and enumerated with <c>await foreach</c>.
    /// If <paramref name="recursive"/> is false, only direct children are returned (delimiter-based).
    /// </summary>
    IAsyncEnumerable<string> ListObjectsWithPrefixStreamAsync(
        string prefix,
        bool recursive = true,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Gets an object as a stream.
    /// </summary>
    Task<Stream> GetObjectAsync(
        string relativePath,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Gets object metadata without downloading the object body.
    /// Returns <see langword="null"/> when the object does not exist.
    /// </summary>
    Task<ObjectMetadata> GetObjectMetadataAsync(
        string relativePath,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Downloads an object to a local file path, overwriting it if it exists.
    /// Parent directories are created when needed.
    /// </summary>
    Task GetObjectAsync(
        string relativePath,
        string localPath,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Checks if an object exists by its relative path.
    /// </summary>
    Task<bool> ExistsAsync(
        string relativePath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Uploads raw bytes.
    /// </summary>
    Task UploadBytesAsync(
        byte[] content,
        string relativePath,
        UploadOptions? options = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Uploads a file from disk.
    /// </summary>
    Task UploadFileAsync(
        string filePath,
        string relativePath,
        UploadOptions? options = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Uploads a stream. For S3 multipart improvements, providers may buffer to a seekable stream.
    /// </summary>
    Task UploadStreamAsync(
        Stream content,
        string relativePath,
        UploadOptions? options = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Uploads a text payload (UTF8 by default).
    /// </summary>
    Task UploadStringAsync(
        string content,
        string relativePath,
        UploadOptions? options = null,
        CancellationToken cancellationToken = default);
}
