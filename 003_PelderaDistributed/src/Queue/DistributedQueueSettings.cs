/*
 * Shared base for publisher and consumer settings: an optional custom name, the global flag and an
 * optional serializer, all printed by the record's ToString.
 */
using Peldera.Distributed.Serialization;
using System.Text;

namespace Peldera.Distributed.Queue
{
    public abstract record DistributedQueueSettings
    {
        public string? CustomName { get; set; }

        public bool IsGlobal { get; set; }

        public IDistributedSerializer? Serializer { get; set; }

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append("CustomName = ");
            builder.Append(CustomName);
            builder.Append(", IsGlobal = ");
            builder.Append(IsGlobal.ToString());
            builder.Append(", Serializer = ");
            builder.Append(Serializer);

            // Returning true tells the derived PrintMembers overrides that members were written,
            // so they put a comma before their own.
            return true;
        }
    }
}
