/*
 * Consumer settings that extend the shared queue settings with priority levels, a degree of
 * parallelism and an optional attempt limit, and add them to the record's printed form.
 */
using System.Text;

namespace Peldera.Distributed.Queue
{
    public record DistributedConsumerSettings : DistributedQueueSettings
    {
        public uint PriorityLevels { get; set; }

        public uint DegreeOfParallelism { get; set; }

        public int? MaxAttempts { get; set; }

        protected override bool PrintMembers(StringBuilder builder)
        {
            // The base PrintMembers returns true, so the separator is always written; a null
            // MaxAttempts then prints as an empty value after its label.
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append("PriorityLevels = ");
            builder.Append(PriorityLevels.ToString());
            builder.Append(", DegreeOfParallelism = ");
            builder.Append(DegreeOfParallelism.ToString());
            builder.Append(", MaxAttempts = ");
            builder.Append(MaxAttempts.ToString());

            return true;
        }
    }
}
