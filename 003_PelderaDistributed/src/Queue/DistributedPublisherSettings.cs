/*
 * Publisher settings adding a priority, an item limit and an optional expiration to the shared
 * queue settings and to the record's printed form.
 */
using System;
using System.Text;

namespace Peldera.Distributed.Queue
{
    public record DistributedPublisherSettings : DistributedQueueSettings
    {
        public uint Priority { get; set; }

        public int MaxItems { get; set; }

        public TimeSpan? Expiration { get; set; }

        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append("Priority = ");
            builder.Append(Priority.ToString());
            builder.Append(", MaxItems = ");
            builder.Append(MaxItems.ToString());
            builder.Append(", Expiration = ");
            // A null Expiration prints as an empty value after its label.
            builder.Append(Expiration.ToString());

            return true;
        }
    }
}
