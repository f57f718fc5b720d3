/*
 * Options of the online verb: the inherited scanning flags, plus switches for evidence saving,
 * cloud analysis and manifest upload, and the cloud account, report and threshold settings of
 * IScaConfigurationFlags.
 */
using CommandLine;
using ScaResolver.CommandLineArgs.CloudConfiguration;

namespace ScaResolver.Verbs.Online;

[Verb("online", HelpText = "Resolve the project's dependencies and analyze them in the cloud.")]
public class OnlineConfigurationFlags : ScanVerbConfigurationFlags, IScaConfigurationFlags
{
    [Option("save-evidence-path", HelpText = "JSON file the resolved dependencies are also saved to.")]
    public string? SaveEvidencePath { get; set; }

    [Option('l', "disable-cloud-analysis", HelpText = "Only resolve and save the dependencies; nothing is sent to the cloud.")]
    public bool DisableEvidenceCloudAnalysis { get; set; }

    [Option("no-upload-manifest", HelpText = "Do not send the manifest files.")]
    public bool NoUploadManifest { get; set; }

    /// <summary>
    /// OnlineExecutionModeExtensions reads this only when container scanning is enabled.
    /// </summary>
    [Option("containers-result-path", HelpText = "JSON file the resolved container packages are saved to.")]
    public string? ContainersResultPath { get; set; }

    /// <summary>
    /// These implement IScaConfigurationFlags and carry no Option attribute in this class; the
    /// upload verb declares the same set.
    /// </summary>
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
