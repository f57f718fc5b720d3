using Microsoft.Extensions.FileSystemGlobbing;

namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

/// <summary>
/// Glob patterns, given one by one or comma-separated. A pattern without '/' is matched against
/// each name in a relative path, so "package.json" finds the manifest in any folder and
/// "node_modules" everything under such a folder; a pattern with '/' must match the whole path.
/// </summary>
public sealed class ScanFilePattern
{
    public ScanFilePattern()
    {
    }

    public ScanFilePattern(string patterns) : this(new[] { patterns })
    {
    }

    public ScanFilePattern(IEnumerable<string> patterns)
    {
        Patterns = patterns.Where(p => p != null)
            .SelectMany(p => p.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
            .ToList();
    }

    public List<string> Patterns { get; set; } = [];

    public void AppendPatterns(ScanFilePattern scanFilePattern) => Patterns.AddRange(scanFilePattern.Patterns);

    public bool IsMatchingAnyPattern(string path)
    {
        var normalizedPath = path.Replace('\\', '/').TrimStart('/');
        var names = normalizedPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        return Patterns.Any(pattern => pattern.Contains('/')
            ? IsMatch(pattern, normalizedPath)
            : names.Any(name => IsMatch(pattern, name)));
    }

    private static bool IsMatch(string pattern, string path) =>
        new Matcher(StringComparison.OrdinalIgnoreCase).AddInclude(pattern).Match(path).HasMatches;
}
