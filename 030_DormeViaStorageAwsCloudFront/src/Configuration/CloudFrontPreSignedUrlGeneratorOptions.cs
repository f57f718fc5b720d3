/*
 * Carries the generator's settings and checks them on construction. The base URL, the
 * base64-encoded private key and the key-pair id must be non-blank, and the expiry in minutes must
 * be positive, with a default of 5.
 */
namespace DormeVia.Storage.Aws.CloudFront.Configuration;

public record CloudFrontPreSignedUrlGeneratorOptions
{
    public string BaseUrl { get; init; }

    public string PrivateKey { get; init; }

    public string PublicKeyId { get; init; }

    public int UrlExpirationInMinutes { get; init; }

    public CloudFrontPreSignedUrlGeneratorOptions(
        string baseUrl,
        string privateKey,
        string publicKeyId,
        int urlExpirationInMinutes = 5)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(baseUrl);
        ArgumentException.ThrowIfNullOrWhiteSpace(privateKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(publicKeyId);
        // Zero or negative minutes are refused here, before the generator's own positive-expiry
        // check could fail on every call.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(urlExpirationInMinutes);

        BaseUrl = baseUrl;
        PrivateKey = privateKey;
        PublicKeyId = publicKeyId;
        UrlExpirationInMinutes = urlExpirationInMinutes;
    }
}
