/*
 * Options shared by every verb. The configuration provider reads ConfigPath first to load the
 * file, and the other values are then merged over that file's contents.
 */
using CommandLine;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

public interface ICommonConfigurationFlags
{
    /// <summary>
    /// The only option that is not merged with the file, because it names the file itself.
    /// </summary>
    [Option('c', "config-path", HelpText = "YAML configuration file; flags given here override its values.")]
    string? ConfigPath { get; set; }

    [Option('n', "project-name", HelpText = "Project name.")]
    string? ProjectName { get; set; }

    [Option("log-level", HelpText = "debug, info, warning, error, verbose or fatal (default info).")]
    string? LogLevel { get; set; }

    [Option("logs-directory", HelpText = "Folder of the log files (default logs).")]
    string? LogsDirectory { get; set; }

    /// <summary>
    /// Plain bools read false when the option is absent; the merge passes false to Or along with
    /// the file's value.
    /// </summary>
    [Option('q', "quiet", HelpText = "No log output on the console.")]
    bool Quiet { get; set; }

    [Option("bypass-exit-code", HelpText = "Exit with 0 whatever the outcome.")]
    bool BypassExitCode { get; set; }

    [Option("break-on-manifest-failure", HelpText = "Fail when a manifest cannot be resolved.")]
    bool BreakOnManifestFailure { get; set; }

    /// <summary>
    /// Each entry is parsed by ProxyArgumentsParser during the merge.
    /// </summary>
    [Option("proxies", HelpText = "Proxies as http:HOST:PORT[@USER:PASSWORD] and/or https:HOST:PORT[@USER:PASSWORD].")]
    IEnumerable<string> Proxies { get; set; }
}
