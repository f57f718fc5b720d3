using Peldera.Distributed.Queue;
using Newtonsoft.Json;

namespace Peldera.Distributed.Serialization.NewtonSoft;

/// <summary>
/// Distributed message serializer backed by the
/// <see href="https://www.newtonsoft.com/json">Newtonsoft.Json</see> library.
/// </summary>
public sealed class DistributedNewtonsoftSerializer : IDistributedSerializer
{
    // Null values are omitted unless custom settings are supplied.
    private readonly JsonSerializerSettings _options = new() { NullValueHandling = NullValueHandling.Ignore };

    /// <param name="options">
    /// Optional custom Newtonsoft settings. When <c>null</c>, the messages are
    /// serialized with null values omitted.
    /// </param>
    public DistributedNewtonsoftSerializer(JsonSerializerSettings? options = null)
    {
        // Supplied settings replace the defaults entirely, so null values are omitted only if the
        // caller sets NullValueHandling.Ignore.
        if (options is not null)
        {
            _options = options;
        }
    }

    /// <inheritdoc />
    public string Serialize(object message)
    {
        // The same settings drive both directions, so what one instance writes, it can read back.
        return JsonConvert.SerializeObject(message, _options);
    }

    /// <inheritdoc />
    public T? Deserialize<T>(string message)
    {
        // Returns default(T) when the text is the JSON literal null.
        return JsonConvert.DeserializeObject<T>(message, _options);
    }
}
