/*
 * Entry point of the fluent REST client; a call chain starts with a timeout.
 */
namespace Peldera.MicroserviceCommunication.ApiClient;

public interface IMicroserviceRestClient
{
    IMicroserviceRestClientStateProvider TimeoutAfter(TimeSpan timeout);
}
