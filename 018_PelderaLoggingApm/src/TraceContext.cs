/*
 * Holds an optional serialized trace header passed between transaction calls.
 */
namespace Peldera.Logging.Apm;


public class TraceContext
{
    public readonly string? TraceData;

    public TraceContext(string? outgoingTraceData)
    {
        TraceData = outgoingTraceData;
    }

}
