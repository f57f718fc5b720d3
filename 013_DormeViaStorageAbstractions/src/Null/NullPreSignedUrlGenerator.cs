/*
 * Pre-signed URL generator that does no signing: both methods ignore the path and expiration and
 * return an already completed task holding the same fixed URI.
 */
namespace DormeVia.Storage.Abstractions.Null;

public class NullPreSignedUrlGenerator: IPreSignedUrlGenerator
{
    public Task<Uri> GenerateUploadUrlAsync(string relativePath, TimeSpan? expiration = null)
    {
        return Task.FromResult(new Uri("https://invalid.url"));
    }

    public Task<Uri> GenerateDownloadUrlAsync(string relativePath, TimeSpan? expiration = null)
    {
        return Task.FromResult(new Uri("https://invalid.url"));
    }
}
