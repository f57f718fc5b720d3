/*
 * Sets a RestSharp serializer on the chain's state, which Put then installs on its client. It
 * returns the state so the chain can continue to Put.
 */
using RestSharp.Serializers;

namespace Peldera.MicroserviceCommunication.ApiClient.MicroserviceRestClientStateProviderExtensions;

public static class SerializerExtensions
{
    public static IMicroserviceRestClientState AddSerializer(this IMicroserviceRestClientStateProvider stateProvider, Func<IRestSerializer> serializer)
    {
        stateProvider.State.Serializer = serializer;
        return stateProvider.State;
    }
}
