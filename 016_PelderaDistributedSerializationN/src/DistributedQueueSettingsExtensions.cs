using Peldera.Distributed.Queue;
using Newtonsoft.Json;

namespace Peldera.Distributed.Serialization.NewtonSoft;

/// <summary>
/// Each call builds a fresh serializer instance.
/// </summary>
public static class DistributedQueueSettingsExtensions
{
    /// <summary>
    /// Switches the serializer used by the distributed queue to the Newtonsoft.Json
    /// based implementation, with optional custom JSON settings.
    /// </summary>
    public static TSetting WithNewtonsoftSerializer<TSetting>(
        this TSetting settings,
        JsonSerializerSettings? options = null)
        where TSetting : DistributedQueueSettings
    {
        // Any serializer set earlier is replaced, so the last configuration call wins.
        settings.Serializer = new DistributedNewtonsoftSerializer(options);
        // Returns the same instance typed as TSetting, so chained calls keep the derived settings
        // type.
        return settings;
    }
}
