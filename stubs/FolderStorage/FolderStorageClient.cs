// Stand-in for the object storage (S3) and its pre-signed links: each object is a file under the folder named by
// $FOLDER_STORAGE_PATH (default: <temp>/folder-storage), at its key; a download link is the file's file:// URI.
// Only the members the resolver calls are kept; the rest throw NotSupportedException.
using DormeVia.Storage.Abstractions;

namespace FolderStorage;

public sealed class FolderStorageClient : IStorageClient, IPreSignedUrlGenerator
{
    public const string FolderVariable = "FOLDER_STORAGE_PATH";

    private readonly string _root = Environment.GetEnvironmentVariable(FolderVariable) is { Length: > 0 } folder
        ? folder
        : Path.Combine(Path.GetTempPath(), "folder-storage");

    private string PathOf(string key, bool create = false)
    {
        var path = Path.Combine(_root, key);
        if (create)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        }

        return path;
    }

    public Task<bool> ExistsAsync(string relativePath, CancellationToken cancellationToken = default) =>
        Task.FromResult(File.Exists(PathOf(relativePath)));

    public async Task<Stream> GetObjectAsync(string relativePath, CancellationToken cancellationToken = default) =>
        File.Exists(PathOf(relativePath))
            ? new MemoryStream(await File.ReadAllBytesAsync(PathOf(relativePath), cancellationToken))
            : throw new ObjectNotFoundException();

    public Task UploadFileAsync(string filePath, string relativePath, UploadOptions? options = null, CancellationToken cancellationToken = default)
    {
        File.Copy(filePath, PathOf(relativePath, true), true);
        return Task.CompletedTask;
    }

    public async Task UploadStreamAsync(Stream content, string relativePath, UploadOptions? options = null, CancellationToken cancellationToken = default)
    {
        await using var file = File.Create(PathOf(relativePath, true));
        await content.CopyToAsync(file, cancellationToken);
    }

    public Task UploadStringAsync(string content, string relativePath, UploadOptions? options = null, CancellationToken cancellationToken = default) =>
        File.WriteAllTextAsync(PathOf(relativePath, true), content, cancellationToken);

    public Task<Uri> GenerateDownloadUrlAsync(string relativePath, TimeSpan? expiration = null) =>
        Task.FromResult(new Uri(Path.GetFullPath(PathOf(relativePath))));

    public Task<Uri> GenerateUploadUrlAsync(string relativePath, TimeSpan? expiration = null) => throw new NotSupportedException();
    public Task CopyObjectAsync(string relativePath, string destRelativePath, bool overwrite = true, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task DeleteObjectAsync(string relativePath, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task DeleteObjectsAsync(IReadOnlyCollection<string> storageKeys, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task EnsureBucketExistsAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<IReadOnlyCollection<string>> ListObjectsWithPrefixAsync(string prefix, bool recursive = true, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public IAsyncEnumerable<string> ListObjectsWithPrefixStreamAsync(string prefix, bool recursive = true, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<ObjectMetadata> GetObjectMetadataAsync(string relativePath, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task GetObjectAsync(string relativePath, string localPath, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task UploadBytesAsync(byte[] content, string relativePath, UploadOptions? options = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
}
