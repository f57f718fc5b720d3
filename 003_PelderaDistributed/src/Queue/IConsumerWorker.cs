/*
 * Worker that runs a given consumer type once started and is disposed asynchronously.
 */
using System;

namespace Peldera.Distributed.Queue
{
    public interface IConsumerWorker<TConsumerImplementer, TMessage> : IAsyncDisposable
        where TConsumerImplementer : IDistributedConsumer<TMessage>
    {
        void Start();
    }
}
