using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Pip;

/// <summary>
/// This is the main class that implements the <see cref="IResolutionConfiguration"/> interface.
/// </summary>
internal sealed class PipResolutionConfiguration : IResolutionConfiguration
{
    /// <inheritdoc />
    public ScanFilePattern SupportedFilePatterns =>
        new(new[] { "requirements.txt,requirements-*.txt,requirement.txt,requirement-*.txt", "pyproject.toml", "setup.cfg", "setup.py" });
}
