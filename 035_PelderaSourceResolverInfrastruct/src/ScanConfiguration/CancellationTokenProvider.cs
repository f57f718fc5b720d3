/*
 * Builds the scan's cancellation context lazily on the first call and returns that same context on
 * later calls in its lifetime scope. That context joins the timeout with the external token.
 */
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

/// <summary>
/// One context per lifetime scope; its timeout is the scan's ScanTimeoutInSeconds, counted from
/// the first request (0 means none).
/// </summary>
public sealed class CancellationTokenProvider : ICancellationTokenProvider
{
    private readonly CancellationToken _externalCancellationToken;
    private readonly IScanArgumentsProvider _scanArgumentsProvider;
    private CancellationTokenContext _context;

    public CancellationTokenProvider(CancellationToken externalCancellationToken, IScanArgumentsProvider scanArgumentsProvider)
    {
        _externalCancellationToken = externalCancellationToken;
        _scanArgumentsProvider = scanArgumentsProvider;
    }

    public CancellationTokenContext GetScanCancellationToken()
    {
        if (_context == null)
        {
            // Read at the first call, not in the constructor, so arguments set after the provider
            // is created still count; missing arguments give 0.
            var timeoutInSeconds = _scanArgumentsProvider.GetScanArguments()?.ScanTimeoutInSeconds ?? 0;
            // 600 gives a source that cancels ten minutes after this first call. A value of 0 or
            // less gives None, so only the external token can end the scan.
            var timeoutToken = timeoutInSeconds > 0
                ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutInSeconds)).Token
                : CancellationToken.None;
            _context = new CancellationTokenContext(timeoutToken, _externalCancellationToken);
        }

        return _context;
    }
}
