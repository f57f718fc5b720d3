/*
 * Outcome kinds for one consumption pass, from no message found through success.
 */
namespace Peldera.Distributed.Queue
{
    public enum ConsumptionResult
    {
        NoMessage,
        NotAcknowledged,
        Error,
        Success
    }
}
