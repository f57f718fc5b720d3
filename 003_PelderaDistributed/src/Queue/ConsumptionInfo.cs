/*
 * Read-only snapshot of one consumption outcome: the result it reached, how many attempts ran, and
 * the consumer exception when one was recorded.
 */
namespace Peldera.Distributed.Queue
{
    public readonly struct ConsumptionInfo
    {
        public ConsumptionResult Result { get; }

        public int Attempts { get; }

        public DistributedConsumerException? Error { get; }

        public ConsumptionInfo(ConsumptionResult result, int attempts, DistributedConsumerException? error)
        {
            Result = result;
            Attempts = attempts;
            Error = error;
        }
    }
}
