/*
 * Turns messages into strings and strings back into typed values.
 */
namespace Peldera.Distributed.Serialization
{
    public interface IDistributedSerializer
    {
        string Serialize(object message);

        T Deserialize<T>(string message);
    }
}
