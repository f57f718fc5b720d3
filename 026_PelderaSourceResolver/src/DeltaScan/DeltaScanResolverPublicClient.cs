/*
 * Reads and stores reference scans in the delta scan resolver service over HTTP, addressing each
 * one by project id and hash under a configured resource path. Each request attempt gets a fresh
 * HttpClient from the factory, set up with the configured base address, timeout, extra headers and
 * a bearer token. One shared Polly policy wraps every attempt. It retries transport exceptions and
 * non-success statuses other than 404, waiting a fixed second between tries. Both public methods
 * catch every exception, so callers only ever see null or false on failure.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.MicroserviceCommunication;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Polly;
using Polly.Retry;

namespace Peldera.SourceResolver.DeltaScan;

public sealed class DeltaScanResolverPublicClient : IDeltaScanResolverPublicClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IRequestHeadersCreator _requestHeadersCreator;
    private readonly IExtendedLogger _logger;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    private readonly string _cxOneDomain;
    private readonly string _cxOneAuthToken;
    private readonly string _deltaScanResolverApiResource;
    private readonly TimeSpan _timeout;
    private const string AuthorizationHeader = "Authorization"; 
    
    public DeltaScanResolverPublicClient(
        ISourceResolverConfiguration sourceResolverConfiguration,
        IHttpClientFactory httpClientFactory,
        IRequestHeadersCreator requestHeadersCreator,
        IExtendedLogger logger)
    {
        _httpClientFactory = httpClientFactory;
        _requestHeadersCreator = requestHeadersCreator;
        _logger = logger;
        _cxOneDomain = sourceResolverConfiguration.BrimeDorDomain;
        _cxOneAuthToken = sourceResolverConfiguration.BrimeDorAuthToken;
        _deltaScanResolverApiResource = sourceResolverConfiguration.DeltaScanResolverApiResource;
        // The timeout is set on each client, so it limits a single attempt and not the whole retry
        // sequence.
        _timeout = TimeSpan.FromSeconds(sourceResolverConfiguration.DeltaScanResolverClientTimeoutInSeconds);
        var numberOfRetries = sourceResolverConfiguration.DeltaScanResolverClientNumberOfRetries;
        // With N configured retries a call makes up to N+1 attempts. For example, 3 retries give 4
        // attempts and about 3 seconds of waiting. 404 is left out so that a missing reference
        // scan returns at once instead of being retried. Once retries run out, Polly hands back
        // the last response, or rethrows the last exception.
        _retryPolicy = Policy
            .Handle<HttpRequestException>()
            .OrResult<HttpResponseMessage>(r => !r.IsSuccessStatusCode && r.StatusCode != HttpStatusCode.NotFound)
            .WaitAndRetryAsync(
                numberOfRetries,
                _ => TimeSpan.FromSeconds(1),
                onRetry: (result, timeSpan, retryCount, _) =>
                {
                    // Result is null when the retry was caused by an exception, so the status part
                    // of the message is empty then.
                    _logger.Warning($"Request failed with {result.Result?.StatusCode}. Waiting {timeSpan} before next retry. Retry attempt {retryCount}.");
                });
    }
    
    public async Task<ReferenceScan?> GetReferenceScanAsync(Guid projectId, string hash)
    {
        var resource = $"{_deltaScanResolverApiResource}/project/{projectId}/hash/{hash}/reference-scan";
        try
        {
            // The lambda runs again on every attempt, so each retry builds a new client and a new
            // request.
            var response = await _retryPolicy.ExecuteAsync(() => ExecuteGetAsync(resource));
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger.Debug($"Reference scan not found for project {projectId} with hash {hash}.");
                return null;
            }
            // This is reached only when every attempt ended with a non-success status other than
            // 404.
            if (!response.IsSuccessStatusCode)
            {
                _logger.Warning($"Failed to get reference scan from DeltaScanResolver service. Status: {response.StatusCode}.");
                return null;
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<ReferenceScanModel>(responseContent, JsonSerializerOptions);
            
            // Deserialize returns null when the body is the JSON literal null.
            if (result is null)
            {
                _logger.Warning("Failed to deserialize reference scan response from DeltaScanResolver service.");
                return null;
            }

            return new ReferenceScan(result.ScanId, result.CreationDateTime);
        }
        catch (Exception e)
        {
            _logger.Error($"Error fetching reference scan from DeltaScanResolver service for project {projectId}", e);
            return null;
        }
    }
    
    public async Task<bool> PostReferenceScanAsync(Guid projectId, string hash, Guid scanId, bool isOnPrem, int ttlInDays)
    {
        var resource = $"{_deltaScanResolverApiResource}/project/{projectId}/hash/{hash}/reference-scan";
        try
        {
            // The body is serialized again for each attempt inside ExecutePostAsync, because
            // HttpContent cannot be sent twice.
            var response = await _retryPolicy.ExecuteAsync(() => ExecutePostAsync(resource, scanId, isOnPrem, ttlInDays));
            if (!response.IsSuccessStatusCode)
            {
                _logger.Warning($"Failed to store reference scan in DeltaScanResolver service. Status: {response.StatusCode}");
                return false;
            }

            _logger.Debug($"Successfully stored reference scan {scanId} for project {projectId} with hash {hash} in DeltaScanResolver service.");
            return true;
        }
        catch (Exception e)
        {
            _logger.Error($"Error storing reference scan in DeltaScanResolver service for project {projectId}", e);
            return false;
        }
    }

    private async Task<HttpResponseMessage> ExecuteGetAsync(string resource)
    {
        // GetAsync buffers the response content by default, so the body can still be read after
        // this client is disposed.
        using var client = CreateHttpClient();
        return await client.GetAsync(resource);
    } 
    
    private async Task<HttpResponseMessage> ExecutePostAsync(string resource, Guid scanId, bool isOnPrem, int ttlInDays)
    {
        using var client = CreateHttpClient();
        var requestContent = JsonSerializer.Serialize(new ReferenceScanPostRequest()
        {
            ScanId = scanId,
            IsOnPrem = isOnPrem,
            TtlInDays = ttlInDays
        }, JsonSerializerOptions);
        var content = new StringContent(requestContent, Encoding.UTF8, "application/json");
        return await client.PostAsync(resource, content);
    }

    private HttpClient CreateHttpClient()
    {
        var client = _httpClientFactory.CreateClient();
        client.BaseAddress = new Uri(_cxOneDomain);
        client.Timeout = _timeout;
        // A null header set from the creator becomes an empty dictionary. The Authorization entry
        // is written last, so it replaces any entry with that exact key.
        var headers = _requestHeadersCreator.CreateAllHeaders() ?? new Dictionary<string, string>();
        headers[AuthorizationHeader] = $"Bearer {_cxOneAuthToken}";
        foreach (var header in headers)
        {
           // TryAddWithoutValidation skips header format checks, and its false result is ignored.
           client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value); 
        }

        return client;
    }

    /// <summary>
    /// Case-insensitive matching lets camelCase JSON fields fill the PascalCase properties. The
    /// same instance is used both to serialize and to deserialize.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };
}
