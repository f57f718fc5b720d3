/*
 * Pairs a manifest's relative path with its resolve options and an ignore flag, all fixed at
 * construction. IManifestFileResolveParams exposes only the path, for callers that need nothing
 * else.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models;

public interface IManifestFileResolveParams
{
    string ManifestFileRelativePath { get; }
}

public sealed class ManifestResolvingConfiguration : IManifestFileResolveParams
{
    public ManifestResolvingConfiguration(string manifestFileRelativePath, ResolveOptions resolveOptions, bool isIgnored)
    {
        ManifestFileRelativePath = manifestFileRelativePath;
        ResolveOptions = resolveOptions;
        IsIgnored = isIgnored;
    }

    public string ManifestFileRelativePath { get; }
    public ResolveOptions ResolveOptions { get; }
    public bool IsIgnored { get; }
}
