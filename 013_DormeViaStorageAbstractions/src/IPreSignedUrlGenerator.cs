namespace DormeVia.Storage.Abstractions;

/// <summary>
/// Both methods take an optional expiration; a null expiration leaves the lifetime to the
/// implementation.
/// </summary>
public interface IPreSignedUrlGenerator
{
    /// <summary>
    /// Generates a pre-signed URL that allows upload without AWS credentials.
    /// </summary>
    Task<Uri> GenerateUploadUrlAsync(string relativePath, TimeSpan? expiration = null);

    /// <summary>
    /// Generates a pre-signed URL that allows reading the object without AWS credentials.
    /// </summary>
    Task<Uri> GenerateDownloadUrlAsync(string relativePath, TimeSpan? expiration = null);
}
