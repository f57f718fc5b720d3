using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

public static class DefaultExcludePatterns
{
    // Folders of installed packages, version control and this tool's own temporary files: the
    // manifests in them are not the project's.
    private static readonly string[] Patterns = ["node_modules", "bower_components", ".git", ".sca-resolver"];

    /// <summary>
    /// Empty when the scan overrides the default excludes.
    /// </summary>
    public static ScanFilePattern GetAdditionalScanExcludePattern(IScanArguments scanArguments) =>
        scanArguments.OverrideDefaultExcludePattern ? new ScanFilePattern() : new ScanFilePattern(Patterns);
}
