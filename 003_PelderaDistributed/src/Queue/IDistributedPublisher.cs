/*
 * Publishes a message of any type, with optional per-call settings.
 */
using System.Threading.Tasks;

namespace Peldera.Distributed.Queue
{
    public interface IDistributedPublisher
    {
        Task Publish<TMessage>(TMessage message, DistributedPublisherSettings? settings = null);
    }
}
