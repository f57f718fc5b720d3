/*
 * Hands out the cancellation context a scan runs under, through a single method.
 */
namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

public interface ICancellationTokenProvider
{
    CancellationTokenContext GetScanCancellationToken();
}
