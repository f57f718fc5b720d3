using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Gradle;

/// <summary>
/// The modules of a multi-project build, resolved together with their root manifest.
/// </summary>
public sealed class GradleResolveOptions(IEnumerable<GradleModule> modules)
    : ResolveOptions(DependencyType.Gradle, nameof(GradleDependencyResolver))
{
    public IEnumerable<GradleModule> Modules { get; } = modules;
}
