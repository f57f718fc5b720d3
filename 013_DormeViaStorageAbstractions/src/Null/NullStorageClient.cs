/*
 * Storage client that does no storage work. Every write, copy, delete and bucket check completes
 * at once, and every read reports an empty store: listings are empty, existence checks return
 * false, metadata is null and a fetched stream holds no bytes. Code written against the interface
 * can run with no storage backend.
 */
namespace DormeVia.Storage.Abstractions.Null;

public class NullStorageClient : IStorageClient
{
    public Task CopyObjectAsync(string relativePath, string destRelativePath, bool overwrite = true,
        CancellationToken cancellationToken = default)
    {
        // The overwrite flag is ignored and nothing is copied, so no destination object appears.
        return Task.CompletedTask;
    }

    public Task DeleteObjectAsync(string relativePath, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task DeleteObjectsAsync(IReadOnlyCollection<string> storageKeys, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task EnsureBucketExistsAsync(CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task<IReadOnlyCollection<string>> ListObjectsWithPrefixAsync(string prefix,
        bool recursive = true, CancellationToken cancellationToken = default)
    {
        // Array.Empty returns a shared zero-length array, so no new array is allocated on each
        // call.
        return Task.FromResult<IReadOnlyCollection<string>>(Array.Empty<string>());
    }

    public async IAsyncEnumerable<string> ListObjectsWithPrefixStreamAsync(string prefix,
        bool recursive = true, CancellationToken cancellationToken = default)
    {
        // The iterator ends before yielding, so an await foreach over it runs zero times, and the
        // cancellation token is never checked.
        yield break;
    }

    public Task<Stream> GetObjectAsync(
        string relativePath,
        CancellationToken cancellationToken = default)
    {
        // Each call returns a new empty MemoryStream that the caller owns; reading from it yields
        // zero bytes.
        return Task.FromResult<Stream>(new MemoryStream());
    }

    /// <summary>
    /// Returns null, as for any object that does not exist.
    /// </summary>
    public Task<ObjectMetadata> GetObjectMetadataAsync(
        string relativePath,
        CancellationToken cancellationToken = default)
    {
        return Task.FromResult<ObjectMetadata>(null);
    }

    public Task GetObjectAsync(
        string relativePath,
        string localPath,
        CancellationToken cancellationToken = default)
    {
        // No file is written or created at the local path, and any file already there is left
        // unchanged.
        return Task.CompletedTask;
    }

    public Task<bool> ExistsAsync(
        string relativePath,
        CancellationToken cancellationToken = default)
    {
        // Returns false for any path, matching the null metadata and the empty listings.
        return Task.FromResult(false);
    }

    public Task UploadBytesAsync(
        byte[] content,
        string relativePath,
        UploadOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task UploadFileAsync(
        string filePath,
        string relativePath,
        UploadOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task UploadStreamAsync(Stream content,
        string relativePath,
        UploadOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task UploadStringAsync(string content, string relativePath,
        UploadOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }
}
