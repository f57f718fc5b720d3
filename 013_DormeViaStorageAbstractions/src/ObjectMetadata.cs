/*
 * Mutable description of a stored object; bucket and key default to empty strings, size to zero,
 * and the other fields stay null until set.
 */
namespace DormeVia.Storage.Abstractions;

public sealed class ObjectMetadata
{
    public string BucketName { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public long Size { get; set; }
    public string? ETag { get; set; }
    public DateTime? LastModified { get; set; }
    public string? ContentType { get; set; }
    public string? StorageClass { get; set; }
}
