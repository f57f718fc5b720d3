/*
 * Registers a factory for RestSharp's JsonNetSerializer on a client state provider, so the client
 * serializes with Newtonsoft.Json, and returns the state that AddSerializer produces.
 */
using Peldera.MicroserviceCommunication.ApiClient.MicroserviceRestClientStateProviderExtensions;
using Newtonsoft.Json;
using RestSharp.Serializers.NewtonsoftJson;

namespace Peldera.MicroserviceCommunication.ApiClient.NewtonsoftJson;

public static class MicroserviceRestClientStateExtensions
{
    /// <summary>
    /// Builds the serializer with its default settings.
    /// </summary>
    public static IMicroserviceRestClientState UseNewtonsoftJson(
        this IMicroserviceRestClientStateProvider stateProvider
    ) =>
        stateProvider.AddSerializer(() => new JsonNetSerializer());

    /// <summary>
    /// The lambda captures settings, so every serializer the factory creates is given this same
    /// object.
    /// </summary>
    public static IMicroserviceRestClientState UseNewtonsoftJson(
        this IMicroserviceRestClientStateProvider stateProvider,
        JsonSerializerSettings settings
    ) =>
        stateProvider.AddSerializer(() => new JsonNetSerializer(settings));
}
