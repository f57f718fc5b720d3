namespace Peldera.SourceResolver.Infrastructure.EmbeddedResources;

/// <summary>
/// A resource embedded in T's assembly, named relative to T's namespace.
/// </summary>
public sealed class EmbeddedResourceKey<T>
{
    public EmbeddedResourceKey(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
