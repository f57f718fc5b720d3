/*
 * Turns messages into JSON text and back with System.Text.Json, sharing one options object so both
 * directions use the same settings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Peldera.Distributed.Serialization;

public sealed class DefaultSerializer : IDistributedSerializer
{
    /// <summary>
    /// Properties whose value is null are left out of the JSON when writing.
    /// </summary>
    private readonly JsonSerializerOptions _defaultOptions = new JsonSerializerOptions()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public DefaultSerializer(JsonSerializerOptions? options = null)
    {
        if (options != null)
        {
            // Caller options replace the defaults whole, so nulls are kept unless the caller sets
            // this too.
            _defaultOptions = options;
        }
    }

    public string Serialize(object message)
    {
        // The object overload serializes the value's runtime type, not the declared type.
        return JsonSerializer.Serialize(message, _defaultOptions);
    }

    public T? Deserialize<T>(string message)
    {
        return JsonSerializer.Deserialize<T>(message, _defaultOptions);
    }
}
