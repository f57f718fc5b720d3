/*
 * The current attempt number and the error from the previous attempt, if any.
 */
using System;

namespace Peldera.Distributed.Queue
{
    public interface IConsumptionContext
    {
        int Attempt { get; }

        Exception? PreviousError { get; }
    }
}
