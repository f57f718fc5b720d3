namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

/// <summary>
/// The scan ends when its timeout passes or the caller cancels, whichever comes first.
/// </summary>
public sealed class CancellationTokenContext
{
    public CancellationTokenContext(CancellationToken timeoutCancellationToken, CancellationToken externalCancellationToken)
    {
        TimeoutCancellationToken = timeoutCancellationToken;
        ExternalCancellationToken = externalCancellationToken;
        ScanCombinedCancellationToken = CancellationTokenSource
            .CreateLinkedTokenSource(timeoutCancellationToken, externalCancellationToken).Token;
    }

    public CancellationToken TimeoutCancellationToken { get; }
    public CancellationToken ExternalCancellationToken { get; }
    public CancellationToken ScanCombinedCancellationToken { get; }
}
