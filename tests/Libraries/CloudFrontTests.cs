using System.Security.Cryptography;
using System.Text;
using System.Web;
using DormeVia.Storage.Aws.CloudFront;
using DormeVia.Storage.Aws.CloudFront.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ScaResolver.Tests.Libraries;

public class CloudFrontTests
{
    [Fact]
    public async Task SignedUrlVerifiesWithPublicKey()
    {
        using var rsa = RSA.Create(2048);
        // The options take the PEM as Base64 of its UTF-8 text, not the raw PEM.
        var pem = Convert.ToBase64String(Encoding.UTF8.GetBytes(rsa.ExportRSAPrivateKeyPem()));
        var generator = new CloudFrontPreSignedUrlGenerator(
            NullLogger<CloudFrontPreSignedUrlGenerator>.Instance,
            new CloudFrontPreSignedUrlGeneratorOptions("https://cdn.example.com", pem, "KEY1"));

        var url = await generator.GenerateDownloadUrlAsync("img/a.png");

        // GetLeftPart drops the query, so only the distribution URL joined with the object key is
        // compared.
        Assert.Equal("https://cdn.example.com/img/a.png", url.GetLeftPart(UriPartial.Path));
        var query = HttpUtility.ParseQueryString(url.Query);
        Assert.Equal("KEY1", query["Key-Pair-Id"]);
        var policy = FromUrlSafe(query["Policy"]!);
        Assert.Contains("\"Resource\":\"https://cdn.example.com/img/a.png\"", Encoding.ASCII.GetString(policy));
        // The signature must be RSA over the exact policy bytes, using SHA-1 with PKCS#1 v1.5
        // padding.
        Assert.True(rsa.VerifyData(policy, FromUrlSafe(query["Signature"]!), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
    }

    /// <summary>
    /// Reverses CloudFront's URL-safe Base64 mapping: '-' to '+', '_' to '=' and '~' to '/'.
    /// </summary>
    private static byte[] FromUrlSafe(string value) =>
        Convert.FromBase64String(value.Replace('-', '+').Replace('_', '=').Replace('~', '/'));
}
