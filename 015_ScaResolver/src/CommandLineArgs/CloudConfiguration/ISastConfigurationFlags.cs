/*
 * Command-line options for the SAST server, the credentials and the project. Each one is optional,
 * and the SAST extension method takes the configuration file's value for any option that is left
 * out.
 */
using CommandLine;

namespace ScaResolver.CommandLineArgs.CloudConfiguration;

public interface ISastConfigurationFlags
{
    /// <summary>
    /// Nullable string, so an option that is not given stays null and the merge falls back to the
    /// file.
    /// </summary>
    [Option("sast-server", HelpText = "SAST server whose results are correlated with the scan.")]
    string? SastServer { get; set; }

    [Option("sast-username", HelpText = "SAST server user name.")]
    string? SastUserName { get; set; }

    [Option("sast-password", HelpText = "SAST server password.")]
    string? SastPassword { get; set; }

    [Option("sast-project-id", HelpText = "SAST project id.")]
    string? SastProjectId { get; set; }

    [Option("sast-project-name", HelpText = "SAST project name, when no id is given.")]
    string? SastProjectName { get; set; }
}
