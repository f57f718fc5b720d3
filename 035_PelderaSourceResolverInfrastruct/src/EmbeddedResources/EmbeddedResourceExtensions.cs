/*
 * Opens a resource embedded in T's assembly, scoping the name by T's namespace, and throws
 * FileNotFoundException instead of returning null.
 */
namespace Peldera.SourceResolver.Infrastructure.EmbeddedResources;

public static class EmbeddedResourceExtensions
{
    public static Stream OpenResourceStream<T>(this EmbeddedResourceKey<T> key) =>
        typeof(T).Assembly.GetManifestResourceStream(typeof(T), key.Name)
        ?? throw new FileNotFoundException($"Embedded resource {typeof(T).Namespace}.{key.Name} not found.");
}
