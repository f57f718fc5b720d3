/*
 * Mutable IScanArguments that also carries settings the interface lacks, such as Gradle scopes,
 * tool paths and tool versions. Only code holding the concrete type can reach those. Collections
 * start empty rather than null, so readers can enumerate them unless a caller or deserializer
 * assigns null.
 */
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

/// <summary>
/// Settable so callers can fill it and JSON can round-trip it. Each instance is a new scan, so it
/// starts with its own scan id.
/// </summary>
public sealed class ScanArguments : IScanArguments
{
    /// <summary>
    /// Newtonsoft sets a serialized ScanId after construction, replacing the generated one; JSON
    /// without ScanId keeps the new Guid.
    /// </summary>
    public Guid ScanId { get; set; } = Guid.NewGuid();
    public Guid ProjectId { get; set; }
    public string TenantId { get; set; }
    public string InternalExecutionId { get; set; }
    public string ProjectName { get; set; }
    public string ProjectSettings { get; set; }
    public string ScaResolverVersion { get; set; }
    public string StoragePath { get; set; }
    public int ScanTimeoutInSeconds { get; set; }
    /// <summary>
    /// Starts as an empty pattern, so ExcludePatterns is not null on a fresh instance.
    /// </summary>
    public ScanFilePattern ExcludePatterns { get; set; } = new();
    public bool OverrideDefaultExcludePattern { get; set; }
    public bool ShouldResolveDependenciesLocally { get; set; }
    public bool ShouldResolvePartialResults { get; set; }
    public bool ShouldUseHoistFlagWhenUseLerna { get; set; }
    public bool UseQuickAnalysis { get; set; }
    public bool HasUserConfigurationFiles { get; set; }
    public bool UsingDeprecatedConfigurationIni { get; set; }
    public bool IgnoreDevDependencies { get; set; }
    public bool IgnoreTestDependencies { get; set; }
    public bool IgnoreProvidedDependencies { get; set; }
    public bool DeltaScanOnPrem { get; set; }
    public bool EnableSbomFirst { get; set; }
    public bool SbomPackagesOnly { get; set; }
    public bool SbomBinariesOnly { get; set; }
    /// <summary>
    /// ParameterSanitization and the Gradle, NugetCliPath, NetRcPath, Ivy, PipDepTreeVersion and
    /// GraphvizVersion members below are not on IScanArguments, so code holding the interface must
    /// cast to read them.
    /// </summary>
    public bool ParameterSanitization { get; set; }
    public string ExtractArchives { get; set; }
    public IEnumerable<string> IncludeArchiveFiles { get; set; } = [];
    public bool IncludeExtensionlessArchives { get; set; }
    public int ExtractDepth { get; set; }
    /// <summary>
    /// Collection expressions give empty arrays; assigning a list replaces the whole sequence.
    /// </summary>
    public IEnumerable<string> GradleDevDependenciesScopes { get; set; } = [];
    public IEnumerable<string> GradlePluginDependenciesScopes { get; set; } = [];
    public IEnumerable<string> GradleIncludedScopes { get; set; } = [];
    public IEnumerable<string> GradleExcludedScopes { get; set; } = [];
    public IEnumerable<string> GradleModulesToIgnore { get; set; } = [];
    public IEnumerable<string> GradleModulesToInclude { get; set; } = [];
    public string NugetCliPath { get; set; }
    public string NetRcPath { get; set; }
    public string IvyReportTarget { get; set; }
    public string IvyReportFilesDir { get; set; }
    public string PipDepTreeVersion { get; set; }
    public string GraphvizVersion { get; set; }
    /// <summary>
    /// Default key comparers, so the string keys of AdditionalManifestPatterns and
    /// ProjectRelativePathsToPythonVersionsMapping are case-sensitive.
    /// </summary>
    public IDictionary<ProxyType, Proxy> Proxies { get; set; } = new Dictionary<ProxyType, Proxy>();
    public IDictionary<DependencyType, string> AdditionalScanArguments { get; set; } = new Dictionary<DependencyType, string>();
    public IDictionary<string, IEnumerable<string>> AdditionalManifestPatterns { get; set; } = new Dictionary<string, IEnumerable<string>>();
    public IReadOnlyDictionary<string, PythonVersion> ProjectRelativePathsToPythonVersionsMapping { get; set; } = new Dictionary<string, PythonVersion>();
}
