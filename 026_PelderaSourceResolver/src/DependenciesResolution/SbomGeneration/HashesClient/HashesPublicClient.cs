/*
 * Sends binary file fingerprints to the hash matching API and collects the matching results. Files
 * are cut into batches of 100 and posted with at most five requests in flight. Each post goes
 * through a retry policy and a freshly built HttpClient carrying the configured headers and a
 * bearer token. All batches share one cancellation source linked to the scan's timeout and
 * external tokens, so a failing batch stops the rest. Results come back unordered, or null when no
 * batch produced one.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Peldera.MicroserviceCommunication;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Polly;
using Polly.Retry;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration.HashesClient;

public class HashesPublicClient : IHashesPublicClient
{
    /// <summary>
    /// Example: 250 files make batches of 100, 100 and 50, giving three posts and up to three
    /// results.
    /// </summary>
    private const int BatchSize = 100;
    private const int MaxParallelism = 5;

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IRequestHeadersCreator _requestHeadersCreator;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    private readonly CancellationTokenContext _cancellationTokenContext;

    private readonly TimeSpan _timeout;

    private readonly string _brimeDorDomain;
    private readonly string _brimeDorAuthToken;
    private readonly string _hashMatchingApi;
    private const string AuthorizationHeader = "Authorization";
    
    private static readonly JsonSerializerOptions JsonSerializerOptions = new ()
    {
        PropertyNameCaseInsensitive = true
    };
    

    public HashesPublicClient(IHttpClientFactory httpClientFactory,
        IRequestHeadersCreator requestHeadersCreator,
        ISourceResolverConfiguration sourceResolverConfiguration,
        ICancellationTokenProvider cancellationTokenProvider,
        Peldera.Logging.Abstractions.Interfaces.IExtendedLogger logger)
    {
        _requestHeadersCreator = requestHeadersCreator;
        _cancellationTokenContext = cancellationTokenProvider.GetScanCancellationToken();
        _httpClientFactory = httpClientFactory;
        
        _hashMatchingApi = sourceResolverConfiguration.HashMatchingApi;
        _brimeDorAuthToken = sourceResolverConfiguration.BrimeDorAuthToken;
        _brimeDorDomain = sourceResolverConfiguration.BrimeDorDomain;
        // Each created HttpClient gets a 10 second timeout. A timeout surfaces as a
        // TaskCanceledException, which the retry policy does not handle.
        _timeout = TimeSpan.FromSeconds(10);

        const int maxRetryAttempts = 3;
        // Retries on HttpRequestException or any non-success status, three times after the first
        // try with a fixed one-second wait, so a batch makes at most four attempts.
        _retryPolicy = Policy
            .Handle<HttpRequestException>()
            .OrResult<HttpResponseMessage>(r => !r.IsSuccessStatusCode)
            .WaitAndRetryAsync(maxRetryAttempts,
                _ => TimeSpan.FromSeconds(1),
                (result, timeSpan, retryCount, _) =>
                {
                    logger.Warning($"Request failed with {result.Result?.StatusCode}. " +
                                   $"Waiting {timeSpan} before next retry. Retry attempt {retryCount}.");
                    // The failed response is not used again.
                    result.Result?.Dispose();
                });
    }

    public async Task<List<MatchingResultDto>?> 
        GetPackagesInformationViaHashesApi(IReadOnlyCollection<FileMetadata> binaryFiles, Guid scanId)
    {
        // An empty input gives no batches, so the method returns null.
        var chunks = binaryFiles.Chunk(BatchSize);
        var resource = $"{_hashMatchingApi}/match/{scanId}";
        
        // cts is local so that a failing batch can cancel its siblings; linking it with the scan's
        // timeout and external tokens lets either of those stop the loop as well.
        using var cts = new CancellationTokenSource();
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(
            cts.Token,
            _cancellationTokenContext.TimeoutCancellationToken,
            _cancellationTokenContext.ExternalCancellationToken);
        var ct = linkedCts.Token;
        
        var results = new ConcurrentBag<MatchingResultDto>();

        // Each batch is handed to ResolveBatch once; all retries happen inside it.
        await Parallel.ForEachAsync(chunks, new ParallelOptions
        {
            MaxDegreeOfParallelism = MaxParallelism,
            CancellationToken = ct
        }, async (batch, ct) =>
        {
            try
            {
                var result = await ResolveBatch(batch, resource, cts, ct);
                if (result != null)
                {
                    results.Add(result);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation, including the one ResolveBatch raises after a failed status, is
                // passed on unchanged.
                throw;
            }
            catch (Exception)
            {
                // Any other error, such as an exhausted retry on an exception or unreadable JSON,
                // cancels the shared source. It is then replaced by an OperationCanceledException,
                // so the caller sees a cancellation rather than the original exception.
                await cts.CancelAsync();
                cts.Token.ThrowIfCancellationRequested();
            }
        });
        
        // ConcurrentBag keeps no order, so results do not line up with the input batches.
        return results.IsEmpty ? null : results.ToList();
        
    }

    private async Task<MatchingResultDto?> ResolveBatch(FileMetadata[] batch,
        string resource,
        CancellationTokenSource cancellationTokenSource,
        CancellationToken ct)
    {
        // The projection is lazy and is serialized again on every attempt. Files without
        // fingerprints are sent with null Fingerprints, and each fingerprint type is sent as its
        // ToString text.
        var request = batch.Select(binaryFile => new FileMetadataDto
        {
            RelativePath = binaryFile.RelativePath,
            Fingerprints = binaryFile.Fingerprints?.Select(fp => new FingerprintDto
            {
                Type = fp.Type.ToString(),
                Value = fp.Value
            }).ToList()
        });

        using var response = await _retryPolicy.ExecuteAsync(retryCt =>
            ExecutePostAsync(resource, request, retryCt), ct);
        
        // Reached only when the last attempt still failed. Cancelling the shared source stops the
        // other batches, and the throw ends this one.
        if (!response.IsSuccessStatusCode)
        {
            await cancellationTokenSource.CancelAsync();
            cancellationTokenSource.Token.ThrowIfCancellationRequested();
        }

        var jsonStringResult = await response.Content.ReadAsStringAsync(ct);
        // Property names are matched case-insensitively; a JSON null body yields null, which the
        // caller skips.
        var result = JsonSerializer.Deserialize<MatchingResultDto>(jsonStringResult, JsonSerializerOptions);

        return result;
    }

    private async Task<HttpResponseMessage> ExecutePostAsync(string resource,
        IEnumerable<FileMetadataDto> requestBody,
        CancellationToken ct)
    {
        // A new client is built for each attempt and disposed once the response has been returned.
        using var httpClient = CreateHttpClient();
        var jsonString = JsonSerializer.Serialize(requestBody, JsonSerializerOptions);
        var jsonContent = new StringContent(jsonString, Encoding.UTF8, "application/json");
        
        // A relative resource is resolved against the BrimeDor domain set as BaseAddress.
        return await httpClient.PostAsync(resource, jsonContent, ct);
    }
    
    private HttpClient CreateHttpClient()
    {
        var client = _httpClientFactory.CreateClient();
        client.BaseAddress = new Uri(_brimeDorDomain);
        client.Timeout = _timeout;

        var headers = _requestHeadersCreator.CreateAllHeaders() ?? new Dictionary<string, string>();
        // The bearer token is set last, so it replaces any Authorization header from the creator;
        // a null header set from the creator is treated as empty.
        headers[AuthorizationHeader] = $"Bearer {_brimeDorAuthToken}";

        foreach (var header in headers)
        {
            // TryAddWithoutValidation skips header format checks and does not throw for a header
            // it rejects.
            client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
        }
        return client;
    }
}
