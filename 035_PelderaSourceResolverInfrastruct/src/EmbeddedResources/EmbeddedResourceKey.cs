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

public static class EmbeddedResourceExtensions
{
    public static Stream OpenResourceStream<T>(this EmbeddedResourceKey<T> key) =>
        typeof(T).Assembly.GetManifestResourceStream(typeof(T), key.Name)
        ?? throw new FileNotFoundException($"Embedded resource {typeof(T).Namespace}.{key.Name} not found.");
}

/// <summary>
/// Handed to components that read embedded resources.
/// </summary>
public interface IEmbeddedResourceProvider
{
}

public sealed class EmbeddedResourceProvider : IEmbeddedResourceProvider
{
}
