/*
 * Options of the upload verb, which sends a result saved by the offline verb. It implements the
 * common, SAST and cloud flag interfaces directly instead of deriving from
 * ScanVerbConfigurationFlags, so it has no scan-path, archive or package-manager flags. Its own
 * options name the saved files to send.
 */
using CommandLine;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;

namespace ScaResolver.Verbs.Upload;

[Verb("upload", HelpText = "Send a result saved by the offline verb to the cloud for analysis.")]
public class UploadConfigurationFlags : ICommonConfigurationFlags, ISastConfigurationFlags, IScaConfigurationFlags
{
    /// <summary>
    /// The only value that UploadExecutionModeExtensions passes through ThrowIfNull after merging
    /// it with the file's.
    /// </summary>
    [Option('r', "resolver-result-path", HelpText = "JSON file saved by the offline verb.")]
    public string? ResolverResultPath { get; set; }

    [Option("manifests-path", HelpText = "Folder of the scanned project, whose manifest files are sent too.")]
    public string? ManifestsPath { get; set; }

    /// <summary>
    /// Taken unconditionally on upload, whereas the online verb reads its containers path only when
    /// container scanning is enabled.
    /// </summary>
    [Option("containers-result-path", HelpText = "Container packages JSON file saved by the offline verb.")]
    public string? ContainersResultPath { get; set; }

    [Option("sast-result-path", HelpText = "SAST results file saved by the offline verb.")]
    public string? SastResultPath { get; set; }

    /// <summary>
    /// From here on, the members implement ICommonConfigurationFlags, ISastConfigurationFlags and
    /// IScaConfigurationFlags, with no Option attribute in this class.
    /// </summary>
    public string? ConfigPath { get; set; }
    public string? ProjectName { get; set; }
    public string? LogLevel { get; set; }
    public string? LogsDirectory { get; set; }
    public bool Quiet { get; set; }
    public bool BypassExitCode { get; set; }
    public bool BreakOnManifestFailure { get; set; }
    public IEnumerable<string> Proxies { get; set; }
    public string? SastServer { get; set; }
    public string? SastUserName { get; set; }
    public string? SastPassword { get; set; }
    public string? SastProjectId { get; set; }
    public string? SastProjectName { get; set; }
    public string? ScaAppUrl { get; set; }
    public string? Account { get; set; }
    public string? Username { get; set; }
    public string? Password { get; set; }
    public string? SsoProviderName { get; set; }
    public IEnumerable<string> ScanTags { get; set; }
    public Severity? SeverityThreshold { get; set; }
    public string? ReportPath { get; set; }
    public string? ReportType { get; set; }
    public IEnumerable<string> ReportExtension { get; set; }
    public IEnumerable<string> ReportContent { get; set; }
}
