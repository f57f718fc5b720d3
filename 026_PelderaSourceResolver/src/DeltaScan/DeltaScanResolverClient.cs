/*
 * Tells the delta scan resolver service which cloud scan is the reference for an on-prem scan,
 * sending one PUT per call through the shared microservice REST client with a configured timeout,
 * retry count and service authentication.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.MicroserviceCommunication.ApiClient;
using Peldera.MicroserviceCommunication.ApiClient.NewtonsoftJson;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Interfaces.DeltaScan;

namespace Peldera.SourceResolver.DeltaScan;

public sealed class DeltaScanResolverClient : IDeltaScanResolverClient
{
    private readonly IMicroserviceRestClient _microServiceRestClient;
    private readonly IExtendedLogger _logger;
    private readonly string _deltaScanResolverApi;
    private readonly TimeSpan _timeout;
    /// <summary>
    /// Read from configuration once at construction, so every request uses the same endpoint,
    /// timeout and retry count.
    /// </summary>
    private readonly int _numberOfRetries;

    public DeltaScanResolverClient(ISourceResolverConfiguration sourceResolverConfiguration,
        IMicroserviceRestClient microServiceRestClient,
        IExtendedLogger logger)
    {
        _microServiceRestClient = microServiceRestClient;
        _logger = logger;
        _deltaScanResolverApi = sourceResolverConfiguration.DeltaScanResolverApi;
        _timeout = TimeSpan.FromSeconds(sourceResolverConfiguration.DeltaScanResolverClientTimeoutInSeconds);
        _numberOfRetries = sourceResolverConfiguration.DeltaScanResolverClientNumberOfRetries;
    }
    
    /// <summary>
    /// Returns true when the PUT completes without throwing and false on any exception. The
    /// exception is logged with both ids rather than rethrown, so callers must check the result.
    /// </summary>
    public async Task<bool> PutReferenceScanAsync(Guid onPremScanId, Guid onCloudScanId)
    {
        var resource = $"/scan/{onPremScanId}/link-reference-scan";

        try
        {
            // The on-prem id goes in the route and the cloud id goes in the body.
            var request = new ReferenceScanLinkPutRequest
            {
                ScanId = onCloudScanId
            };

            await _microServiceRestClient
                .TimeoutAfter(_timeout)
                .WithRetries(_numberOfRetries)
                .UseNewtonsoftJson()
                .UseServiceAuthentication()
                .Put(_deltaScanResolverApi, resource, request);

            _logger.Debug($"Successfully update reference scan linkin DeltaScanResolver service. OnPremScanId: {onPremScanId}, OnCloudScanId: {onCloudScanId}");
            return true;
        }
        catch (Exception e)
        {
            _logger.Error($"Error updating reference scan link in DeltaScanResolver service. OnPremScanId: {onPremScanId}, OnCloudScanId: {onCloudScanId}", e);
            return false;
        }
    }
}
