/*
 * Message handler that supplies its own consumer settings and consumes one message with its
 * attempt context.
 */
using System.Threading.Tasks;

namespace Peldera.Distributed.Queue
{
    public interface IDistributedConsumer<in TMessage>
    {
        public DistributedConsumerSettings Settings { get; }

        Task Consume(TMessage message, IConsumptionContext context);
    }
}
