using System.Diagnostics;

namespace Peldera.MicroserviceCommunication;

/// <summary>
/// Propagates the current trace (W3C traceparent); null when no activity is running.
/// </summary>
public class RequestHeadersCreator : IRequestHeadersCreator
{
    public IDictionary<string, string>? CreateAllHeaders() =>
        Activity.Current?.Id is { } traceParent ? new Dictionary<string, string> { { "traceparent", traceParent } } : null;
}
