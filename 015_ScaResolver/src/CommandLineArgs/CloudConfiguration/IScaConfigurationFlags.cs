/*
 * Command-line options for the cloud risk service: where it is, how to sign in, scan tags, the
 * failure threshold and the reports to save. Strings and the severity stay null when they are not
 * given. The list options stay empty, and the SCA extension method then uses the file's values.
 */
using CommandLine;

namespace ScaResolver.CommandLineArgs.CloudConfiguration;

public interface IScaConfigurationFlags
{
    [Option("sca-app-url", HelpText = "URL of the cloud risk service.")]
    string? ScaAppUrl { get; set; }

    /// <summary>
    /// Short aliases -a, -u and -p apply only to the account and the credentials.
    /// </summary>
    [Option('a', "account", HelpText = "Account (tenant) name.")]
    string? Account { get; set; }

    [Option('u', "username", HelpText = "User name.")]
    string? Username { get; set; }

    [Option('p', "password", HelpText = "Password.")]
    string? Password { get; set; }

    [Option("sso-provider-name", HelpText = "Sign in through this SSO provider instead of a user name and password.")]
    string? SsoProviderName { get; set; }

    [Option("scan-tags", HelpText = "Tags of the scan.")]
    IEnumerable<string> ScanTags { get; set; }

    /// <summary>
    /// Nullable enum, so "not given" can be told apart from any severity and the file's threshold
    /// is used instead.
    /// </summary>
    [Option("severity-threshold", HelpText = "Fail (exit 6) when vulnerabilities of this severity or higher are found: Info, Low, Medium, High or Critical.")]
    Severity? SeverityThreshold { get; set; }

    [Option("report-path", HelpText = "Folder the reports are saved to.")]
    string? ReportPath { get; set; }

    [Option("report-type", HelpText = "Report type (default Risk).")]
    string? ReportType { get; set; }

    /// <summary>
    /// The list options accept several values; an empty list hands the choice to the file.
    /// </summary>
    [Option("report-extension", HelpText = "Report formats to save: json, xml, csv.")]
    IEnumerable<string> ReportExtension { get; set; }

    [Option("report-content", HelpText = "Report sections to keep.")]
    IEnumerable<string> ReportContent { get; set; }
}
