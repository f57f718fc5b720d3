/*
 * Builds PUT requests to other services through a fluent chain. TimeoutAfter creates a new
 * MicroserviceRestClientState, WithRetries and UseServiceAuthentication set fields on it, and Put
 * sends the request with RestSharp. The state object is both provider and state, so State returns
 * the state itself and every step changes that same object.
 */
using RestSharp;
using RestSharp.Serializers;

namespace Peldera.MicroserviceCommunication.ApiClient;

/// <summary>
/// Each call chain starts a fresh state, so the shared client keeps no per-call settings.
/// </summary>
public class MicroserviceRestClient : IMicroserviceRestClient
{
    private readonly IRequestHeadersCreator _requestHeadersCreator;

    public MicroserviceRestClient(IRequestHeadersCreator requestHeadersCreator) => _requestHeadersCreator = requestHeadersCreator;

    public IMicroserviceRestClientStateProvider TimeoutAfter(TimeSpan timeout) => new MicroserviceRestClientState(_requestHeadersCreator, timeout);
}

public class MicroserviceRestClientState : IMicroserviceRestClientStateProvider, IMicroserviceRestClientState
{
    private readonly IRequestHeadersCreator _requestHeadersCreator;
    private readonly TimeSpan _timeout;
    /// <summary>
    /// Zero unless WithRetries is called, which means a single attempt.
    /// </summary>
    private int _retries;
    private bool _serviceAuthentication;

    public MicroserviceRestClientState(IRequestHeadersCreator requestHeadersCreator, TimeSpan timeout)
    {
        _requestHeadersCreator = requestHeadersCreator;
        _timeout = timeout;
    }

    public IMicroserviceRestClientState State => this;

    public Func<IRestSerializer>? Serializer { get; set; }

    public IMicroserviceRestClientStateProvider WithRetries(int retries)
    {
        _retries = retries;
        return this;
    }

    /// <summary>
    /// Sends the service's own headers (from IRequestHeadersCreator) with the request.
    /// </summary>
    public IMicroserviceRestClientState UseServiceAuthentication()
    {
        _serviceAuthentication = true;
        return this;
    }

    /// <summary>
    /// Tries once plus the configured retries; throws the last failure.
    /// </summary>
    public async Task Put(string api, string resource, object body)
    {
        // The timeout becomes RestSharp's limit in milliseconds; for example, 30 seconds gives
        // 30000.
        using var client = new RestClient(new RestClientOptions(api) { MaxTimeout = (int)_timeout.TotalMilliseconds });
        if (Serializer != null) client.UseSerializer(Serializer);
        var request = new RestRequest(resource, Method.Put).AddJsonBody(body);
        // Headers are built once, before the loop, so every attempt sends the same set. A null set
        // adds none.
        if (_serviceAuthentication) request.AddHeaders(_requestHeadersCreator.CreateAllHeaders() ?? new Dictionary<string, string>());
        // Attempts run back to back with no delay. With _retries at 2, at most 3 requests are
        // sent, and a negative value still sends one.
        for (var attempt = 0; ; attempt++)
        {
            var response = await client.ExecuteAsync(request);
            if (response.IsSuccessful || attempt >= _retries)
            {
                response.ThrowIfError();
                return;
            }
        }
    }
}
