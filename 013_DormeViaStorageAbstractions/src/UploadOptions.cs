namespace DormeVia.Storage.Abstractions;

public sealed class UploadOptions
{
    /// <summary>
    /// Content Type (MIME type) of the object, e.g. "application/json" or "application/pdf".
    /// </summary>
    public string ContentType { get; set; } = "application/octet-stream";

    /// <summary>
    /// If true, an existing object with the same key will be overwritten.
    /// </summary>
    public bool Overwrite { get; set; } = true;

    /// <summary>
    /// Optional object tags to attach (key/value pairs).
    /// Example: { "team": "sca", "env": "prod" }.
    /// </summary>
    public IDictionary<string, string>? Tags { get; set; }

    /// <summary>
    /// Amazon-style canned ACL (e.g. "private", "public-read").
    /// </summary>
    public CannedAcl? CannedAcl { get; set; }

    /// <summary>
    /// Key/value metadata stored with the object (not HTTP headers).
    /// This is intentionally provider-agnostic.
    /// </summary>
    public IDictionary<string, string>? CustomHeaders { get; set; }

    /// <summary>
    /// Null leaves these headers unset on the stored object.
    /// </summary>
    public string? CacheControl { get; set; }
    public string? ContentDisposition { get; set; }
    public string? ContentEncoding { get; set; }

    /// <summary>
    /// Optional server-side encryption hint
    /// </summary>
    public string? ServerSideEncryption { get; set; }

    /// <summary>
    /// Provider-specific storage class. Null or empty means use the bucket's default storage class.
    /// </summary>
    public string? StorageClass { get; set; }
}

/// <summary>
/// Closed set of ACL values: the constructor is private, so only the four static instances can
/// exist and Acl is never null on them.
/// </summary>
public class CannedAcl
{
    public string? Acl { get; private set; }
    public static readonly CannedAcl Private = new CannedAcl("private");
    public static readonly CannedAcl PublicRead = new CannedAcl("public-read");
    public static readonly CannedAcl PublicReadWrite = new CannedAcl("public-read-write");
    public static readonly CannedAcl AuthenticatedRead = new CannedAcl("authenticated-read");

    private CannedAcl(string acl)
    {
        Acl = acl;
    }
}
