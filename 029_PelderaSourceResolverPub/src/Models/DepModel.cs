/*
 * Maps one package entry of the lock file; its name comes from a description that is either a
 * plain string or a mapping.
 */
using YamlDotNet.Serialization;

namespace Peldera.SourceResolver.Pub.Models;

public class DepModel
{
    [YamlMember(Alias = "version")]
    public string Version { get; init; }

    [YamlMember(Alias = "source")]
    public string Source { get; init; }

    /// <summary>
    /// A mapping without a name key gives an empty string, while a non-string name value gives
    /// null.
    /// </summary>
    public string Name => DescriptionRaw switch
    {
        string str => str,
        Dictionary<object, object> dictionary when dictionary.TryGetValue("name", out var name) => name as string,
        _ => string.Empty
    };

    [YamlMember(Alias = "description")]
    public object DescriptionRaw { get; init; }
}
