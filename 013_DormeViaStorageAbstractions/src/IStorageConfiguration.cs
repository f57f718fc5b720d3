/*
 * Shared storage settings: a named constant, plus bucket name, base path and pre-signed link
 * lifetime in minutes.
 */
namespace DormeVia.Storage.Abstractions;

public static class StorageConstants
{
    public const string CloudFront = "CloudFront";
}

public interface IStorageConfiguration
{
    string BucketName { get; }
    string BaseStoragePath { get; }
    int PreSignedLinksExpirationInMinutes { get; }
}
