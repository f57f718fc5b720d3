/*
 * One mutable class serves two roles: ConfigurationLoader deserializes the YAML file into it, and
 * the online and upload extensions create a fresh instance, fill it from the flags and the file,
 * and return it as the run's configuration. It also implements IScaAppClientConfiguration, so the
 * same object can be handed to the cloud client. Properties without an initializer start as null,
 * false or zero. The initializers below are the values a new instance starts with.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using ScaAppClient;
using ScaResolver.Verbs;

namespace ScaResolver.Configuration;

/// <summary>
/// The run's configuration, and also the model the configuration file is read into; the
/// initializers are the defaults of settings neither a flag nor the file gives.
/// </summary>
public class ScaResolverConfiguration : IScaResolverConfiguration, IScaAppClientConfiguration
{
    /// <summary>
    /// Not on IScaResolverConfiguration; the verb extensions set it to Online or Upload when they
    /// build the run's configuration.
    /// </summary>
    public ExecutionMode Mode { get; set; }
    /// <summary>
    /// Filled by ConfigurationLoader when the YAML cannot be parsed, then copied forward by the
    /// verb extensions.
    /// </summary>
    public string? Errors { get; set; }
    public bool BypassExitCode { get; set; }
    public string? ScanPath { get; set; }
    /// <summary>
    /// Non-null with a placeholder default, although the interface declares it nullable.
    /// </summary>
    public string ProjectName { get; set; } = "project-name";
    public string? ScaAppUrl { get; set; }
    public string? Username { get; set; }
    public string? Password { get; set; }
    public string? Account { get; set; }
    public string? SsoProviderName { get; set; }
    public string? SaveEvidencePath { get; set; }
    public bool DisableEvidenceCloudAnalysis { get; set; }
    public bool NoUploadManifest { get; set; }
    public string? ManifestsPath { get; set; }
    public string? ResolverResultPath { get; set; }
    public string? ContainersResultPath { get; set; }
    public bool EnableContainerScan { get; set; }
    /// <summary>
    /// Collections start empty rather than null, so an instance that nothing has filled enumerates
    /// nothing.
    /// </summary>
    public IEnumerable<string> ContainersImages { get; set; } = [];
    public string? SastServer { get; set; }
    public string? SastUserName { get; set; }
    public string? SastPassword { get; set; }
    public string? SastProjectId { get; set; }
    public string? SastProjectName { get; set; }
    public string? SastResultPath { get; set; }
    /// <summary>
    /// The three SAST minute settings have no initializer, so they start at 0.
    /// </summary>
    public int OldResultsThresholdMinutes { get; set; }
    public int EngineResultsSendTimeOutMinutes { get; set; }
    public int EngineResultsReceiveTimeOutMinutes { get; set; }
    public IEnumerable<string> ScanTags { get; set; } = [];
    public bool BreakOnManifestFailure { get; set; }
    public bool EnableSbomFirst { get; set; }
    public string? SbomOutputPath { get; set; }
    /// <summary>
    /// Matches the default that the offline verb's --sbom-output-name help text states.
    /// </summary>
    public string SbomOutputName { get; set; } = "sbom.json";
    public bool SbomPackagesOnly { get; set; }
    public bool SbomBinariesOnly { get; set; }
    public bool DisableDeltaScan { get; set; }
    public string? ReportPath { get; set; }
    public string? ReportType { get; set; }
    public IEnumerable<string> ReportExtension { get; set; } = [];
    public IEnumerable<string> ReportContent { get; set; } = [];
    public Severity? SeverityThreshold { get; set; }
    public string? ExcludePatterns { get; set; }
    public bool OverrideDefaultExcludes { get; set; }
    public bool IgnoreDevDependencies { get; set; }
    public bool IgnoreTestDependencies { get; set; }
    public PythonVersion? PythonVersion { get; set; }
    public string? ExtractArchives { get; set; }
    public IEnumerable<string> IncludeArchiveFiles { get; set; } = [];
    public bool IncludeExtensionlessArchives { get; set; }
    /// <summary>
    /// Starts at 1, whereas the other int settings here start at 0.
    /// </summary>
    public int ExtractDepth { get; set; } = 1;
    /// <summary>
    /// Dictionaries also start empty, as Proxies and AdditionalManifestPatterns do below.
    /// </summary>
    public IDictionary<DependencyType, string> AdditionalScanArguments { get; set; } = new Dictionary<DependencyType, string>();
    public IEnumerable<string> GradleDevDependenciesScopes { get; set; } = [];
    public IEnumerable<string> GradlePluginDependenciesScopes { get; set; } = [];
    public IEnumerable<string> GradleIncludeScopes { get; set; } = [];
    public IEnumerable<string> GradleExcludedScopes { get; set; } = [];
    public IEnumerable<string> GradleModulesToIgnore { get; set; } = [];
    public IEnumerable<string> GradleModulesToInclude { get; set; } = [];
    public IDictionary<ProxyType, Proxy> Proxies { get; set; } = new Dictionary<ProxyType, Proxy>();
    public string? NugetCliPath { get; set; }
    public string? NetRcPath { get; set; }
    public string? IvyReportTarget { get; set; }
    public string? IvyReportFilesDir { get; set; }
    public string? PipDepTreeVersion { get; set; }
    public string? GraphvizVersion { get; set; }
    public IDictionary<string, IEnumerable<string>> AdditionalManifestPatterns { get; set; } = new Dictionary<string, IEnumerable<string>>();
    public bool DisableParameterSanitization { get; set; }
    /// <summary>
    /// LogLevel and LogsDirectory start as info and logs, while the verb flags declare both as
    /// nullable strings.
    /// </summary>
    public string LogLevel { get; set; } = "info";
    public string LogsDirectory { get; set; } = "logs";
    public bool Quiet { get; set; }
    public string? PrivateDependencyName { get; set; }
    public string? PrivateDependencyVersion { get; set; }
    public string? PrivateDependencyType { get; set; }
}
