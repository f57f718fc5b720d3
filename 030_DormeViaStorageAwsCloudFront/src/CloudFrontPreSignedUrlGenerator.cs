/*
 * Produces CloudFront signed URLs for stored objects. Both public methods log the request, fall
 * back to the configured expiry and hand off to GeneratePreSignedUrl. That method turns the path
 * into a full URL and builds a custom policy with an epoch-seconds deadline. It signs the policy's
 * SHA-1 hash with the RSA private key and appends policy, signature, expiry and key-pair id as
 * query parameters. The key text and default expiry are set once in the constructor and only read
 * afterwards.
 */
using System.Security.Cryptography;
using System.Text;
using DormeVia.Storage.Abstractions;
using DormeVia.Storage.Aws.CloudFront.Configuration;
using Microsoft.Extensions.Logging;

namespace DormeVia.Storage.Aws.CloudFront;

public sealed partial class CloudFrontPreSignedUrlGenerator : IPreSignedUrlGenerator
{
    private readonly ILogger<CloudFrontPreSignedUrlGenerator> _logger;
    private readonly string _cloudFrontBaseUrl;
    /// <summary>
    /// Holds PEM text rather than base64: the constructor decodes the configured value once, and
    /// Convert.FromBase64String throws a FormatException there if it is not valid base64.
    /// </summary>
    private readonly string _cloudFrontPrivateKeyBase64;
    private readonly string _cloudFrontPublicKeyId; 
    private readonly TimeSpan _defaultExpiration; 

    public CloudFrontPreSignedUrlGenerator(
        ILogger<CloudFrontPreSignedUrlGenerator> logger,
        CloudFrontPreSignedUrlGeneratorOptions options)
    {
        _logger = logger;
        _cloudFrontBaseUrl = options.BaseUrl;
        _cloudFrontPrivateKeyBase64 = Encoding.UTF8.GetString(Convert.FromBase64String(options.PrivateKey));
        _cloudFrontPublicKeyId = options.PublicKeyId;
        _defaultExpiration = TimeSpan.FromMinutes(options.UrlExpirationInMinutes);
    }

    /// <summary>
    /// Errors reach the caller at call time, not on await, because the work runs synchronously and
    /// returns an already completed task.
    /// </summary>
    public Task<Uri> GenerateDownloadUrlAsync(string relativePath, TimeSpan? expiration = null)
    {
        LogGeneratingPreSignedUrl(_logger, "download", relativePath);

        try
        {
            return GeneratePreSignedUrl(relativePath, expiration ?? _defaultExpiration);
        }
        catch (Exception exception)
        {
            LogPreSignedUrlError(_logger, exception, "download", relativePath);
            throw;
        }
    }

    /// <summary>
    /// Builds the same kind of URL as the download method; only the logged operation label differs.
    /// </summary>
    public Task<Uri> GenerateUploadUrlAsync(string relativePath, TimeSpan? expiration = null)
    {
        LogGeneratingPreSignedUrl(_logger, "upload", relativePath);

        try
        {
            return GeneratePreSignedUrl(relativePath, expiration ?? _defaultExpiration);
        }
        catch (Exception exception)
        {
            LogPreSignedUrlError(_logger, exception, "upload", relativePath);
            throw;
        }
    }

    /// <summary>
    /// Grants access to exactly resourceUrl until the given epoch second; both values are inserted
    /// into the JSON text as they are, with the date written unquoted as a number.
    /// </summary>
    private static string CreatePolicyStatement(string resourceUrl, string expirationDate)
    {        
        return $"{{\"Statement\":[{{\"Resource\":\"{resourceUrl}\",\"Condition\":{{\"DateLessThan\":{{\"AWS:EpochTime\":{expirationDate}}}}}}}]}}";
    }

    private static string GetFullUrl(string objectUrl, string cloudFrontBaseUrl)
    {
        // Any value starting with "http", which includes https, is kept as absolute; otherwise
        // "a/b.jpg" becomes the base URL plus "/a/b.jpg".
        return objectUrl.StartsWith(Uri.UriSchemeHttp) 
            ? objectUrl 
            : cloudFrontBaseUrl + "/" + objectUrl;
    }

    /// <summary>
    /// Replaces the three base64 characters that clash in a query string: '+' becomes '-', '='
    /// becomes '_', and '/' becomes '~'.
    /// </summary>
    private static string ToUrlSafeBase64String(byte[] bytes)
    {
        return
            Convert.ToBase64String(bytes)
                .Replace('+', '-')
                .Replace('=', '_')
                .Replace('/', '~');
    }

    private Task<Uri> GeneratePreSignedUrl(string objectUrl, TimeSpan expiration)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(objectUrl);
        // Rejects zero or negative spans, so no caller can ask for a URL that is already expired.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(expiration, TimeSpan.Zero, "Expiration must be positive.");

        objectUrl = GetFullUrl(objectUrl, _cloudFrontBaseUrl);

        // With the 5-minute default, a request at epoch second 1000 gives the text "1300".
        var expirationDate = DateTimeOffset.UtcNow.Add(expiration)
            .ToUnixTimeSeconds()
            .ToString();

        var policyStatement = CreatePolicyStatement(objectUrl, expirationDate);
        var policyStatementBytes = Encoding.ASCII.GetBytes(policyStatement);

        var policy = ToUrlSafeBase64String(policyStatementBytes);
        // The hash covers the same bytes that were encoded into the Policy parameter, so the
        // signature and the policy always match.
        var policyHash = SHA1.HashData(policyStatementBytes);

        using var rsa = RSA.Create();

        // Any failure in this block, including the invalid-URL exception below, is rethrown as a
        // StorageException wrapping the cause.
        try
        {
            rsa.ImportFromPem(_cloudFrontPrivateKeyBase64);

            var formatter = new RSAPKCS1SignatureFormatter(rsa);

            formatter.SetHashAlgorithm("SHA1");

            var encodedSignature = ToUrlSafeBase64String(formatter.CreateSignature(policyHash));
            var signedUrl = $"{objectUrl}?Policy={policy}&Signature={encodedSignature}&Expires={expirationDate}&Key-Pair-Id={_cloudFrontPublicKeyId}";

            if (Uri.TryCreate(signedUrl, UriKind.Absolute, out var preSignedUrl))
            {
                return Task.FromResult(preSignedUrl);
            }
            throw new StorageException($"An invalid CloudFront pre-signed URL was generated.");
        }
        catch (Exception exception)
        {
            throw new StorageException("There was an error generating the CloudFront pre-signed URL.", exception);
        }
    }

    [LoggerMessage(
        EventId = 1,
        Level = LogLevel.Debug,
        Message = "Generating CloudFront pre-signed {operation} URL for {objectRelativePath}.")]
    public static partial void LogGeneratingPreSignedUrl(ILogger logger, string operation, string objectRelativePath);

    [LoggerMessage(
        EventId = 2,
        Level = LogLevel.Error,
        Message = "Failed to generate CloudFront pre-signed {operation} URL for {objectRelativePath}.")]
    public static partial void LogPreSignedUrlError(ILogger logger, Exception exception, string operation, string objectRelativePath);
}
