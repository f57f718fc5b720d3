/*
 * Contract for a factory that returns a client of type TClient.
 */
namespace Peldera.Collectors.Storage.Abstractions;

public interface IClientFactory<TClient>
{
    TClient CreateClient();
}
