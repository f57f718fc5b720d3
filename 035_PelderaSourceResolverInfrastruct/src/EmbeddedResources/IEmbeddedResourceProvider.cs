namespace Peldera.SourceResolver.Infrastructure.EmbeddedResources;

/// <summary>
/// Handed to components that read embedded resources.
/// </summary>
public interface IEmbeddedResourceProvider
{
}
