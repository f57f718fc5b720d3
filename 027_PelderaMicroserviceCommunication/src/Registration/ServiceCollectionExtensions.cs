/*
 * Registers IHttpClientFactory, then the header creator and REST client as singletons, so every
 * consumer shares one instance of each.
 */
using Microsoft.Extensions.DependencyInjection;
using Peldera.MicroserviceCommunication.ApiClient;

namespace Peldera.MicroserviceCommunication.Registration;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection RegisterMicroserviceCommunication(this IServiceCollection services) =>
        services.AddHttpClient()
            .AddSingleton<IRequestHeadersCreator, RequestHeadersCreator>()
            .AddSingleton<IMicroserviceRestClient, MicroserviceRestClient>();
}
