// Stand-in for the container-image resolver's file extractor: finds Dockerfiles, env files, compose files
// and Helm chart files (templates and values of folders holding a Chart.yaml) under a scan path.
using Microsoft.Extensions.FileSystemGlobbing;

namespace ImageResolver.Domain.FileExtractors.FilesExtractor;

public interface IFilesExtractor
{
    IReadOnlyCollection<string> ExtractDockerfilesPaths(string scanPath);
    IReadOnlyCollection<string> ExtractDockerfilesEnvPaths(string scanPath);
    IReadOnlyCollection<string> ExtractDockerComposeFilesPaths(string scanPath, IEnumerable<string>? excludePatterns);
    IReadOnlyCollection<string> ExtractHelmTemplateFilePaths(string scanPath, IEnumerable<string>? excludePatterns);
}

public class FilesExtractor : IFilesExtractor
{
    public IReadOnlyCollection<string> ExtractDockerfilesPaths(string scanPath) =>
        Find(scanPath, null, "**/Dockerfile", "**/Dockerfile.*", "**/*.dockerfile", "**/Containerfile");

    public IReadOnlyCollection<string> ExtractDockerfilesEnvPaths(string scanPath) => Find(scanPath, null, "**/.env", "**/*.env");

    public IReadOnlyCollection<string> ExtractDockerComposeFilesPaths(string scanPath, IEnumerable<string>? excludePatterns) =>
        Find(scanPath, excludePatterns, "**/docker-compose*.yml", "**/docker-compose*.yaml", "**/compose*.yml", "**/compose*.yaml");

    public IReadOnlyCollection<string> ExtractHelmTemplateFilePaths(string scanPath, IEnumerable<string>? excludePatterns)
    {
        var chartFolders = Find(scanPath, excludePatterns, "**/Chart.yaml").Select(f => Path.GetDirectoryName(f) + Path.DirectorySeparatorChar).ToList();
        return Find(scanPath, excludePatterns, "**/templates/**/*.yaml", "**/templates/**/*.yml", "**/values*.yaml", "**/values*.yml")
            .Where(f => chartFolders.Any(c => f.StartsWith(c, StringComparison.Ordinal))).ToList();
    }

    private static IReadOnlyCollection<string> Find(string scanPath, IEnumerable<string>? excludePatterns, params string[] includes)
    {
        if (!Directory.Exists(scanPath)) return Array.Empty<string>();
        var matcher = new Matcher(StringComparison.OrdinalIgnoreCase);
        matcher.AddIncludePatterns(includes);
        // As in the scan's own exclude patterns, a pattern without '/' matches any name in the relative path.
        matcher.AddExcludePatterns(excludePatterns?.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Contains('/') ? p : "**/" + p) ?? Enumerable.Empty<string>());
        return matcher.GetResultsInFullPath(scanPath).Select(Path.GetFullPath).ToList();
    }
}
