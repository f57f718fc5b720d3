using RestSharp.Serializers;

namespace Peldera.MicroserviceCommunication.ApiClient;

public interface IMicroserviceRestClient
{
    IMicroserviceRestClientStateProvider TimeoutAfter(TimeSpan timeout);
}

public interface IMicroserviceRestClientStateProvider
{
    IMicroserviceRestClientState State { get; }
    IMicroserviceRestClientStateProvider WithRetries(int retries);
}

public interface IMicroserviceRestClientState
{
    Func<IRestSerializer>? Serializer { get; set; }
    IMicroserviceRestClientState UseServiceAuthentication();
    Task Put(string api, string resource, object body);
}
