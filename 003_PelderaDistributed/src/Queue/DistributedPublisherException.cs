/*
 * Publisher exception that also records the priority used for the message, and prints the queue
 * name, scope, priority and message.
 */
using System;

namespace Peldera.Distributed.Queue
{
    /// <summary>
    /// Exception related to the Distributed Queue Publisher.<br/>
    /// See <code>InnerException</code> for specific problems.
    /// </summary>
    public class DistributedPublisherException : DistributedQueueException
    {
        public DistributedPublisherException(string queueName, bool isGlobal, uint priority, string? message = null, Exception? innerException = null)
            : base(queueName, isGlobal, message, innerException)
        {
            Priority = priority;
        }

        public uint Priority { get; }

        /// <summary>
        /// Unlike the base ToString, this text leaves out the inner exception, so its details must
        /// be read from InnerException.
        /// </summary>
        public override string ToString()
            => $"{nameof(DistributedPublisherException)} [{nameof(QueueName)}={QueueName}, {nameof(IsGlobal)}={IsGlobal}, {nameof(Priority)}={Priority}]: {Message}";
    }
}
