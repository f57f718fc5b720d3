/*
 * Reads and writes JSON through Newtonsoft.Json with default settings. It reads from a file path,
 * a string or a stream, and writes to a stream or a file.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.Infrastructure.Json;

/// <summary>
/// JSON through Newtonsoft, so models can carry [JsonProperty] and callers catch its exceptions.
/// </summary>
public interface ICustomConverter
{
    Task<T> DeserializeFromJsonFile<T>(string path);

    Task<T> DeserializeFromString<T>(string json);

    T DeserializeFromStream<T>(Stream stream);

    Task SerializeToStream(object value, Stream stream);

    Task SerializeToJsonFile<T>(T value, string path, bool indented = false);
}

public sealed class CustomConverter : ICustomConverter
{
    /// <summary>
    /// Uses System.IO.File directly, not the injected IFileSystem, and reads the whole file into
    /// memory before parsing.
    /// </summary>
    public async Task<T> DeserializeFromJsonFile<T>(string path) =>
        JsonConvert.DeserializeObject<T>(await File.ReadAllTextAsync(path));

    /// <summary>
    /// Parses synchronously, so the returned task is already complete; parse errors are thrown from
    /// this call.
    /// </summary>
    public Task<T> DeserializeFromString<T>(string json) => Task.FromResult(JsonConvert.DeserializeObject<T>(json));

    public T DeserializeFromStream<T>(Stream stream)
    {
        // Disposing the JsonTextReader also disposes the StreamReader, which closes the caller's
        // stream.
        using var reader = new JsonTextReader(new StreamReader(stream));
        return JsonSerializer.CreateDefault().Deserialize<T>(reader);
    }

    /// <summary>
    /// Closes the stream once written.
    /// </summary>
    public async Task SerializeToStream(object value, Stream stream)
    {
        await using var writer = new StreamWriter(stream);
        JsonSerializer.CreateDefault().Serialize(writer, value);
        // Flushes before the writer is disposed at method end, so the buffered text reaches the
        // stream.
        await writer.FlushAsync();
    }

    /// <summary>
    /// indented only switches between multi-line and single-line output.
    /// </summary>
    public Task SerializeToJsonFile<T>(T value, string path, bool indented = false) =>
        File.WriteAllTextAsync(path, JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None));
}
