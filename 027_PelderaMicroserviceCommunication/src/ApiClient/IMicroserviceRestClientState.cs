/*
 * Per-call settings, plus the PUT request that a chain ends with.
 */
using RestSharp.Serializers;

namespace Peldera.MicroserviceCommunication.ApiClient;

public interface IMicroserviceRestClientState
{
    Func<IRestSerializer>? Serializer { get; set; }
    IMicroserviceRestClientState UseServiceAuthentication();
    Task Put(string api, string resource, object body);
}
