using System;
using System.Collections.Generic;

namespace Peldera.Distributed.Queue
{
    /// <summary>
    /// Exception related to Distributed Queue Consumer Worker.<br/>
    /// See <code>InnerException</code> for specific problems.
    /// </summary>
    public class DistributedConsumerException : DistributedQueueException
    {
        /// <summary>
        /// With no failed attempts given, the list is empty, never null.
        /// </summary>
        public DistributedConsumerException(string queueName, bool isGlobal, string? message = null, Exception? innerException = null) : base(queueName, isGlobal, message, innerException)
        {
            FailedAttempts = (new List<Exception>()).AsReadOnly();
        }

        /// <summary>
        /// The list is copied, so later changes to the caller's list do not show here; the same
        /// failures also become an AggregateException inner exception.
        /// </summary>
        public DistributedConsumerException(string queueName, bool isGlobal, string message, IList<Exception> failedAttempts) : base(queueName, isGlobal, message, new AggregateException(failedAttempts))
        {
            FailedAttempts = (new List<Exception>(failedAttempts)).AsReadOnly();
        }

        /// <summary>
        /// Collection of exceptions from all failed attempts.<br/>
        /// Empty if max attempts are equal to 0 (zero).
        /// </summary>
        public IReadOnlyList<Exception> FailedAttempts { get; }
    }
}
