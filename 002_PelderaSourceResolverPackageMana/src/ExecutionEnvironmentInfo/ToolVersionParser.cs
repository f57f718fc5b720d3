using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

public static class ToolVersionParser
{
    private static readonly Regex VersionRegex = new(@"\d+(\.\d+)+");

    /// <summary>
    /// The first dotted number in the tool's output, e.g. "1.16.2"; empty, and logged, when there is none.
    /// </summary>
    public static string ParseToolVersion(IExtendedLogger logger, string packageManager, string output)
    {
        var match = VersionRegex.Match(output);
        if (!match.Success)
            logger.Warning($"{packageManager}: no version found in '{output}'");
        return match.Value;
    }
}
