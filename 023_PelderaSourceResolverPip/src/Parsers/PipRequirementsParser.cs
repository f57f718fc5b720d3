using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Pip.Parsers;

internal sealed class PipRequirementsParser : IPipRequirementsParser
{
    // "name", "name[extra]>=1", "name @ url" and "name ; marker"; a bare URL or path names nothing.
    private static readonly Regex NameRegex = new(@"^([A-Za-z0-9][A-Za-z0-9._-]*)\s*(\[[^\]]*\])?\s*($|[<>=!~;@(,])", RegexOptions.Compiled);
    private static readonly Regex EggRegex = new(@"[#&]egg=([A-Za-z0-9._-]+)", RegexOptions.Compiled);

    /// <summary>
    /// PEP 503: names compare lower case, with any run of '-', '_' and '.' as one '-'.
    /// </summary>
    public static string NormalizePackageName(string name) => Regex.Replace(name, "[-_.]+", "-").ToLowerInvariant();

    public IEnumerable<string> ParsePackagesNames(string[] lines) => lines
        // A '#' starts a comment only at the line start or after whitespace, so "#egg=" survives.
        .Select(line => Regex.Replace(line, @"(^|\s)#.*", string.Empty).Trim())
        .Select(line => EggRegex.Match(line) is { Success: true } egg ? egg.Groups[1].Value
            : line.StartsWith('-') ? string.Empty : NameRegex.Match(line).Groups[1].Value)
        .Where(name => name.Length > 0)
        .Select(NormalizePackageName)
        .Distinct();
}
