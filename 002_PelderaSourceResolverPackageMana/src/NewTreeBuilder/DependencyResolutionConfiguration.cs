/*
 * Holds per-file resolve options keyed by string, plus lists of ignore files and configuration
 * files; all three start empty and are filled in place by callers.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

public sealed class DependencyResolutionConfiguration
{
    public Dictionary<string, ResolveOptions> FileResolveConfigurations { get; }
    public List<string> IgnoreFiles { get; }
    public List<string> ConfigurationFiles { get; }

    public DependencyResolutionConfiguration()
    {
        ConfigurationFiles = [];
        FileResolveConfigurations = [];
        IgnoreFiles = [];
    }
}
