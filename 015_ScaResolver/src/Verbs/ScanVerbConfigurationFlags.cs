/*
 * Base of the offline and online verbs, holding the flags both share: common run settings, scan
 * scope and archive extraction, package-manager tuning, and the SAST connection. The
 * Handle*ConfigurationFlags extensions take an instance together with the file's configuration.
 * The upload verb does not derive from it, so it has none of the scan or package-manager flags.
 */
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.CommandLineArgs.PackageManagers;

namespace ScaResolver.Verbs;

/// <summary>
/// The flags of the verbs that scan a folder; the options are declared on the interfaces.
/// </summary>
public abstract class ScanVerbConfigurationFlags : ICommonConfigurationFlags, IScanConfigurationFlags,
    IPackageManagersConfigurationFlags, ISastConfigurationFlags
{
    /// <summary>
    /// ConfigPath has no counterpart in IScaResolverConfiguration; it exists only as a flag.
    /// </summary>
    public string? ConfigPath { get; set; }
    public string? ProjectName { get; set; }
    /// <summary>
    /// Nullable, unlike the configuration's LogLevel, which starts as info.
    /// </summary>
    public string? LogLevel { get; set; }
    public string? LogsDirectory { get; set; }
    public bool Quiet { get; set; }
    public bool BypassExitCode { get; set; }
    public bool BreakOnManifestFailure { get; set; }
    /// <summary>
    /// Raw strings here, while the configuration holds Proxies as a dictionary keyed by ProxyType,
    /// so a handler has to convert them.
    /// </summary>
    public IEnumerable<string> Proxies { get; set; }
    public string? ScanPath { get; set; }
    public string? ExcludePatterns { get; set; }
    public bool OverrideDefaultExcludes { get; set; }
    public bool IgnoreDevDependencies { get; set; }
    public bool IgnoreTestDependencies { get; set; }
    public string? ExtractArchives { get; set; }
    public IEnumerable<string> IncludeArchiveFiles { get; set; }
    public bool IncludeExtensionlessArchives { get; set; }
    /// <summary>
    /// A plain int, so this property alone cannot tell an absent flag from 0; the configuration's
    /// ExtractDepth starts at 1.
    /// </summary>
    public int ExtractDepth { get; set; }
    public bool EnableContainerScan { get; set; }
    public IEnumerable<string> ContainersImages { get; set; }
    public bool DisableParameterSanitization { get; set; }
    public string? PrivateDependencyName { get; set; }
    public string? PrivateDependencyVersion { get; set; }
    public string? PrivateDependencyType { get; set; }
    public PythonVersion? PythonVersion { get; set; }
    public IEnumerable<string> GradleDevDependenciesScopes { get; set; }
    public IEnumerable<string> GradlePluginDependenciesScopes { get; set; }
    public IEnumerable<string> GradleIncludeScopes { get; set; }
    public IEnumerable<string> GradleExcludedScopes { get; set; }
    public IEnumerable<string> GradleModulesToIgnore { get; set; }
    public IEnumerable<string> GradleModulesToInclude { get; set; }
    public string? NugetCliPath { get; set; }
    public string? NetRcPath { get; set; }
    public string? IvyReportTarget { get; set; }
    public string? IvyReportFilesDir { get; set; }
    public string? PipDepTreeVersion { get; set; }
    public string? GraphvizVersion { get; set; }
    /// <summary>
    /// No SastResultPath here: the offline verb declares its own and the online verb has none.
    /// </summary>
    public string? SastServer { get; set; }
    public string? SastUserName { get; set; }
    public string? SastPassword { get; set; }
    public string? SastProjectId { get; set; }
    public string? SastProjectName { get; set; }
}
