/*
 * Base exception for queue publishing and consuming that carries the queue name and whether the
 * queue is global, and formats them with the message.
 */
using System;

namespace Peldera.Distributed.Queue
{
    /// <summary>
    /// Exceptions related to the Distributed Queue (Publisher and Consumer).<br/>
    /// See <code>InnerException</code> for specific problems.
    /// </summary>
    public class DistributedQueueException : Exception
    {
        public DistributedQueueException(string queueName, bool isGlobal, string? message = null, Exception? innerException = null)
            : base(message, innerException)
        {
            QueueName = queueName;
            IsGlobal = isGlobal;
        }

        public string QueueName { get; }

        public bool IsGlobal { get; }

        public override string ToString()
        {
            // With an inner exception and queue "orders" the text reads
            // "[DistributedQueueException - orders]: Failed - <inner text>."; without one only the
            // message follows the colon.
            var msgSegment = (InnerException != null)
                ? $"{Message} - {InnerException}"
                : Message;

            return $"[{nameof(DistributedQueueException)} - {QueueName}]: {msgSegment}.";
        }
    }
}
