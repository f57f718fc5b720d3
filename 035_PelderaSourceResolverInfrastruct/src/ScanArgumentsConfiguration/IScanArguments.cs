/*
 * Read-only view of a scan's options. UseQuickAnalysis and HasUserConfigurationFiles are the only
 * settable members, so these two can change while the scan runs.
 */
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

/// <summary>
/// The options of one scan, as the resolver's steps read them.
/// </summary>
public interface IScanArguments
{
    /// <summary>
    /// A new Guid for each ScanArguments instance unless a caller or deserializer sets it.
    /// </summary>
    Guid ScanId { get; }
    Guid ProjectId { get; }
    string TenantId { get; }
    string InternalExecutionId { get; }
    string ProjectName { get; }
    string ProjectSettings { get; }
    string ScaResolverVersion { get; }
    string StoragePath { get; }
    /// <summary>
    /// CancellationTokenProvider treats a value of 0 or less as no timeout.
    /// </summary>
    int ScanTimeoutInSeconds { get; }
    /// <summary>
    /// Holds the user's patterns. DefaultExcludePatterns supplies the built-in ones separately, or
    /// an empty pattern when OverrideDefaultExcludePattern is true.
    /// </summary>
    ScanFilePattern ExcludePatterns { get; }
    bool OverrideDefaultExcludePattern { get; }
    bool ShouldResolveDependenciesLocally { get; }
    bool ShouldResolvePartialResults { get; }
    bool ShouldUseHoistFlagWhenUseLerna { get; }
    bool UseQuickAnalysis { get; set; }
    bool HasUserConfigurationFiles { get; set; }
    bool UsingDeprecatedConfigurationIni { get; }
    bool IgnoreDevDependencies { get; }
    bool IgnoreTestDependencies { get; }
    bool IgnoreProvidedDependencies { get; }
    bool DeltaScanOnPrem { get; }
    bool EnableSbomFirst { get; }
    bool SbomPackagesOnly { get; }
    bool SbomBinariesOnly { get; }
    string ExtractArchives { get; }
    IEnumerable<string> IncludeArchiveFiles { get; }
    bool IncludeExtensionlessArchives { get; }
    int ExtractDepth { get; }
    IDictionary<ProxyType, Proxy> Proxies { get; }
    IDictionary<DependencyType, string> AdditionalScanArguments { get; }
    IDictionary<string, IEnumerable<string>> AdditionalManifestPatterns { get; }
    IReadOnlyDictionary<string, PythonVersion> ProjectRelativePathsToPythonVersionsMapping { get; }
}
