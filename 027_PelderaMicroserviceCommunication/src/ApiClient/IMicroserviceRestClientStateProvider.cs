/*
 * Middle step of a chain: sets retries and leads on to the state.
 */
namespace Peldera.MicroserviceCommunication.ApiClient;

public interface IMicroserviceRestClientStateProvider
{
    IMicroserviceRestClientState State { get; }
    IMicroserviceRestClientStateProvider WithRetries(int retries);
}
