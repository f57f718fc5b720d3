/*
 * Deserializes JSON with Newtonsoft.Json, either from a file read fully through the injected file
 * system or from a string, and tests whether text is a JSON object.
 */
using System.IO.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.Services;

public sealed class JsonParser : IJsonFileParser
{
    private readonly IFileSystem _fileSystem;

    public JsonParser(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }


    public T? Parse<T>(string filePath)
    {
        using FileSystemStream jsonStream = _fileSystem.File.OpenRead(filePath);
        using StreamReader sr = new(jsonStream);

        return JsonConvert.DeserializeObject<T>(sr.ReadToEnd());
    }

    public T? ParseString<T>(string serializedObject)
    {
        return JsonConvert.DeserializeObject<T>(serializedObject);
    }

    public bool IsJsonObject(string jsonString)
    {
        // Invalid JSON makes JToken.Parse throw; arrays and primitive values return false.
        object? json = JToken.Parse(jsonString);

        return json is JObject;
    }
}
