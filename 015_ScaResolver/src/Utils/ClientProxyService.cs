/*
 * Implements the member-less IClientProxyService; its constructor takes the run's concrete
 * configuration and a logger.
 */
using Peldera.Logging.Abstractions.Interfaces;
using ScaResolver.Configuration;

namespace ScaResolver.Utils;

public class ClientProxyService : IClientProxyService
{
    public ClientProxyService(ScaResolverConfiguration configuration, IExtendedLogger logger)
    {
    }
}
