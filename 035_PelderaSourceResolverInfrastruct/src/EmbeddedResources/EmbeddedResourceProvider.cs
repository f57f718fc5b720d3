namespace Peldera.SourceResolver.Infrastructure.EmbeddedResources;

/// <summary>
/// Implements the provider interface, which declares no members; the registrar binds it.
/// </summary>
public sealed class EmbeddedResourceProvider : IEmbeddedResourceProvider
{
}
