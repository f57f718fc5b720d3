/*
 * Options of the offline verb, added to the scanning flags it inherits. They set where the
 * resolved dependencies, container packages and SAST results are written, and whether an SBOM is
 * also written.
 */
using CommandLine;

namespace ScaResolver.Verbs.Offline;

[Verb("offline", HelpText = "Resolve the project's dependencies and save them to a file, without the cloud.")]
public class OfflineConfigurationFlags : ScanVerbConfigurationFlags
{
    /// <summary>
    /// Same short and long name as the upload verb's option, whose help text says it reads the file
    /// this one writes.
    /// </summary>
    [Option('r', "resolver-result-path", HelpText = "JSON file, or folder, the resolved dependencies are saved to.")]
    public string? ResolverResultPath { get; set; }

    [Option("containers-result-path", HelpText = "JSON file, or folder, the resolved container packages are saved to.")]
    public string? ContainersResultPath { get; set; }

    [Option("sast-result-path", HelpText = "JSON file, or folder, the SAST results are saved to.")]
    public string? SastResultPath { get; set; }

    /// <summary>
    /// Of the verbs shown, only this one declares the delta-scan switch; the online verb has none.
    /// </summary>
    [Option("disable-delta-scan", HelpText = "Resolve every manifest, even those unchanged since the project's last scan.")]
    public bool DisableDeltaScan { get; set; }

    [Option("enable-sbom-first", HelpText = "Also save the result as an SBOM.")]
    public bool EnableSbomFirst { get; set; }

    /// <summary>
    /// Nullable here, whereas ScaResolverConfiguration.SbomOutputName is non-null with sbom.json as
    /// its initializer.
    /// </summary>
    [Option("sbom-output-name", HelpText = "SBOM file name (default sbom.json).")]
    public string? SbomOutputName { get; set; }

    [Option("sbom-output-path", HelpText = "Folder of the SBOM file (default the scan path).")]
    public string? SbomOutputPath { get; set; }

    [Option("sbom-packages-only", HelpText = "SBOM of packages only.")]
    public bool SbomPackagesOnly { get; set; }

    [Option("sbom-binaries-only", HelpText = "SBOM of binaries only.")]
    public bool SbomBinariesOnly { get; set; }
}
