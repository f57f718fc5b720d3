/*
 * Top-level lock file shape: package entries keyed by package name, and SDK constraints keyed by
 * SDK name.
 */
using YamlDotNet.Serialization;

namespace Peldera.SourceResolver.Pub.Models;

public class PubModel
{
    [YamlMember(Alias = "packages")]
    public Dictionary<string, DepModel> Packages { get; set; }

    [YamlMember(Alias = "sdks")]
    public Dictionary<string, string> Sdks { get; set; }
}
