/*
 * Parses with the CommandLineParser library over three verb classes. On failure it builds the
 * output itself: only the heading for a version request, the help text otherwise. It then throws,
 * so callers get either the parsed flags or an exception.
 */
using CommandLine;
using CommandLine.Text;
using ScaResolver.Verbs.Offline;
using ScaResolver.Verbs.Online;
using ScaResolver.Verbs.Upload;

namespace ScaResolver.CommandLine;

/// <summary>
/// Parses the arguments into the chosen verb's flags. Help and version requests and bad arguments
/// write the help text (or the version) and end the run.
/// </summary>
public class CommandLineArgumentsProcessor
{
    public object Process(string[] args, string version, TextWriter? helpWriter)
    {
        using var parser = new Parser(settings =>
        {
            // Null stops the library printing on its own, so all output goes to helpWriter or
            // standard error below.
            settings.HelpWriter = null;
            settings.CaseInsensitiveEnumValues = true;
        });
        // On success the value is an instance of whichever of the three verb classes the first
        // argument named.
        var result = parser.ParseArguments<OfflineConfigurationFlags, OnlineConfigurationFlags, UploadConfigurationFlags>(args);
        if (result is Parsed<object> parsed)
            return parsed.Value;

        var errors = ((NotParsed<object>)result).Errors.ToList();
        var heading = $"ScaResolver {version}";
        (helpWriter ?? Console.Error).WriteLine(errors.IsVersion() ? heading : HelpText.AutoBuild(result, help =>
        {
            help.Heading = heading;
            help.Copyright = string.Empty;
            return HelpText.DefaultParsingErrorsHandler(result, help);
        }, example => example, verbsIndex: errors.Any(e => e is NoVerbSelectedError or BadVerbSelectedError or HelpVerbRequestedError)));

        // Help and version requests end the run as a cancellation; any other parse error is an
        // argument error.
        if (errors.IsHelp() || errors.IsVersion())
            throw new OperationCanceledException();
        throw new ArgumentException("Invalid command-line arguments (-h for help)");
    }
}
