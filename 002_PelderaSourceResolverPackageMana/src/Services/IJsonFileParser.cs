/*
 * Deserializes JSON from a file or a string, either of which may yield null.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Services;

public interface IJsonFileParser
{
    T? Parse<T>(string filePath);
    T? ParseString<T>(string serializedObject);
    bool IsJsonObject(string jsonString);
}
