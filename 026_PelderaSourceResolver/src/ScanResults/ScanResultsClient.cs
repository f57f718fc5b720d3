/*
 * Sends scan evidence (manifests, fingerprints, warnings, dependencies) to the scan results
 * service, and asks it to copy evidence from one scan to another. Each list goes through
 * PostInChunks, which cuts it into batches and sends them one after another through Post. Post
 * wraps each single request in the retry policy built in the constructor.
 */
using System.Net.Http.Json;
using Peldera.MicroserviceCommunication;
using Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;
using Peldera.SourceResolver.SandboxManagement.Kubernetes;
using Polly;
using Polly.Retry;

namespace Peldera.SourceResolver.ScanResults;

/// <summary>
/// Posts evidence as JSON to the scan results service at ScanResultsApi, in chunks of
/// ScanResultsPostInChunks items; a request is retried on failure, and a last failure throws.
/// </summary>
public sealed class ScanResultsClient : IScanResultsClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IRequestHeadersCreator _requestHeadersCreator;
    private readonly IEnvironmentConfiguration _configuration;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;

    public ScanResultsClient(IHttpClientFactory httpClientFactory, IRequestHeadersCreator requestHeadersCreator, IEnvironmentConfiguration configuration)
    {
        _httpClientFactory = httpClientFactory;
        _requestHeadersCreator = requestHeadersCreator;
        _configuration = configuration;
        // Retries on a thrown HttpRequestException or a non-success status, one second apart. With
        // ScanResultsClientNumberOfRetries at 3, a request is tried up to 4 times.
        _retryPolicy = Policy
            .Handle<HttpRequestException>()
            .OrResult<HttpResponseMessage>(r => !r.IsSuccessStatusCode)
            .WaitAndRetryAsync(configuration.ScanResultsClientNumberOfRetries, _ => TimeSpan.FromSeconds(1));
    }

    public Task PostManifestsAsync(Guid scanId, IEnumerable<ManifestDto> manifests) => PostInChunks($"scans/{scanId}/manifests", manifests);

    public Task PostFingerprintsAsync(Guid scanId, IEnumerable<FingerprintDto> fingerprints) => PostInChunks($"scans/{scanId}/fingerprints", fingerprints);

    public Task PostWarningsAsync(Guid scanId, IEnumerable<RiskReportWarningDto> warnings) => PostInChunks($"scans/{scanId}/warnings", warnings);

    public Task PostDependenciesAsync(Guid scanId, IEnumerable<DependencyDto> dependencies) => PostInChunks($"scans/{scanId}/dependencies", dependencies);

    public Task PostCopyScanEvidencesDeltaScanAsync(Guid sourceScanId, Guid targetScanId) =>
        Post($"scans/{targetScanId}/copy-evidences", new { SourceScanId = sourceScanId });

    /// <summary>
    /// Batches are awaited one by one, so a failing batch stops the rest while earlier batches stay
    /// posted. For example, 250 items with ScanResultsPostInChunks at 100 give posts of 100, 100
    /// and 50. An empty list sends nothing.
    /// </summary>
    private async Task PostInChunks<T>(string resource, IEnumerable<T> items)
    {
        foreach (var chunk in items.Chunk(_configuration.ScanResultsPostInChunks))
        {
            await Post(resource, chunk);
        }
    }

    private async Task Post(string resource, object body)
    {
        var response = await _retryPolicy.ExecuteAsync(async () =>
        {
            // A new client and content for each attempt: sent content cannot be sent again.
            using var client = _httpClientFactory.CreateClient();
            // Trimming and then adding one slash leaves exactly one trailing '/'. Because of that,
            // the relative resource is appended to the base path rather than replacing its last
            // segment.
            client.BaseAddress = new Uri(_configuration.ScanResultsApi.TrimEnd('/') + "/");
            client.Timeout = TimeSpan.FromSeconds(_configuration.ScanResultsClientTimeoutInSeconds);
            // A null header set from the creator adds no headers.
            foreach (var header in _requestHeadersCreator.CreateAllHeaders() ?? new Dictionary<string, string>())
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
            }

            return await client.PostAsJsonAsync(resource, body);
        });
        // Reached with a non-success status only after the last attempt; this turns that status
        // into an HttpRequestException.
        response.EnsureSuccessStatusCode();
    }
}
