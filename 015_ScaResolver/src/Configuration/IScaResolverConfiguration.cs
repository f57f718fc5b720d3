/*
 * Read-only view of every setting a run uses, combining the SAST settings, the settings that may
 * come from either a flag or the file, and the rest below. ScaResolverConfiguration implements it.
 * ConfigurationLoader deserializes the YAML file into that class, and each verb's
 * HandleConfigurationFlags extension also builds one, receiving the file's values through this
 * interface. There is no execution mode here; only the concrete class carries Mode.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using ScaResolver.Configuration.Sast;

namespace ScaResolver.Configuration;

/// <summary>
/// The configuration file (YAML, keys named as these properties); a flag given on the command line
/// takes precedence over the file's value.
/// </summary>
public interface IScaResolverConfiguration : IMultiSourceConfiguration, ISastConfiguration
{
    /// <summary>
    /// Non-null only when the file could not be parsed as YAML. In that case the loader returns the
    /// defaults with the parser's message here, and the verb extensions copy it into their result.
    /// </summary>
    string? Errors { get; }
    bool BypassExitCode { get; }
    string? ScanPath { get; }
    string? ProjectName { get; }
    string? ScaAppUrl { get; }
    bool NoUploadManifest { get; }
    string? ManifestsPath { get; }
    string? ResolverResultPath { get; }
    string? ContainersResultPath { get; }
    bool EnableContainerScan { get; }
    IEnumerable<string> ContainersImages { get; }
    IEnumerable<string> ScanTags { get; }
    bool BreakOnManifestFailure { get; }
    bool EnableSbomFirst { get; }
    string? SbomOutputPath { get; }
    string SbomOutputName { get; }
    bool SbomPackagesOnly { get; }
    bool SbomBinariesOnly { get; }
    bool DisableDeltaScan { get; }
    string? ReportPath { get; }
    string? ReportType { get; }
    IEnumerable<string> ReportExtension { get; }
    IEnumerable<string> ReportContent { get; }
    /// <summary>
    /// Null means no threshold, which ScanRiskCalculator never reports as exceeded. With High,
    /// Skip((int)High) drops the Info, Low and Medium counts, so only the High and Critical counts
    /// are checked for a value above zero.
    /// </summary>
    Severity? SeverityThreshold { get; }
    string? ExcludePatterns { get; }
    bool OverrideDefaultExcludes { get; }
    bool IgnoreDevDependencies { get; }
    bool IgnoreTestDependencies { get; }
    PythonVersion? PythonVersion { get; }
    string? ExtractArchives { get; }
    IEnumerable<string> IncludeArchiveFiles { get; }
    bool IncludeExtensionlessArchives { get; }
    int ExtractDepth { get; }
    IDictionary<DependencyType, string> AdditionalScanArguments { get; }
    IEnumerable<string> GradleDevDependenciesScopes { get; }
    IEnumerable<string> GradlePluginDependenciesScopes { get; }
    IEnumerable<string> GradleIncludeScopes { get; }
    IEnumerable<string> GradleExcludedScopes { get; }
    IEnumerable<string> GradleModulesToIgnore { get; }
    IEnumerable<string> GradleModulesToInclude { get; }
    IDictionary<ProxyType, Proxy> Proxies { get; }
    string? NugetCliPath { get; }
    string? NetRcPath { get; }
    string? IvyReportTarget { get; }
    string? IvyReportFilesDir { get; }
    string? PipDepTreeVersion { get; }
    string? GraphvizVersion { get; }
    IDictionary<string, IEnumerable<string>> AdditionalManifestPatterns { get; }
    bool DisableParameterSanitization { get; }
    string? LogsDirectory { get; }
    bool Quiet { get; }
}
