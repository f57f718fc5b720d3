/*
 * Reads and edits the Gradle wrapper properties file under a project directory, through the
 * injected file system. `GetDistributionUrlEntry` finds the `distributionUrl` line and its
 * position, and `EvaluateGradleVersionInUse` extracts a major version from that line.
 * `ReplaceLine` overwrites the line at a given position, so callers pass it the index from the
 * first method. `WrapperExists` checks for a launcher script and both wrapper files.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;

namespace Peldera.SourceResolver.Gradle.Models;

public sealed class GradleWrapperUtil(IFileSystem fileSystem)
{
    /// <summary>
    /// Both wrapper paths are relative and are combined with the caller's base directory at each
    /// call.
    /// </summary>
    private static readonly string WrapperJarPath = Path.Combine("gradle", "wrapper", "gradle-wrapper.jar");

    private static readonly string WrapperPropertiesPath =
        Path.Combine("gradle", "wrapper", "gradle-wrapper.properties");

    /// <summary>
    /// For example, ".../gradle-7.6.1-bin.zip" matches from "-7", so the Version group is "7".
    /// </summary>
    private static readonly Lazy<Regex> LazyGradleVersionRegex = new(() => new Regex(@"-(?<Version>\d+)[^\/]*\.zip$"));

    private const string DistributionUrlKey = "distributionurl";
    private const string VersionGroupKey = "Version";

    public bool WrapperExists(string baseDirectory)
    {
        // Either launcher script is enough, but both the jar and the properties file must also
        // exist.
        if (fileSystem.File.Exists(fileSystem.Path.Combine(baseDirectory, "gradlew")) ||
            fileSystem.File.Exists(fileSystem.Path.Combine(baseDirectory, "gradlew.bat")))
            if (fileSystem.File.Exists(fileSystem.Path.Combine(baseDirectory, WrapperJarPath)))
                return fileSystem.File.Exists(fileSystem.Path.Combine(baseDirectory, WrapperPropertiesPath));

        return false;
    }

    /// <summary>
    /// The key is matched as a case-insensitive line prefix. When no line matches, FirstOrDefault
    /// yields the default tuple (null, 0).
    /// </summary>
    public (string? Url, int Index) GetDistributionUrlEntry(string basePath)
    {
        return ReadLines(basePath)
            .Select((line, index) => (Line: line, Index: index))
            .FirstOrDefault(x => x.Line.ToLower().StartsWith(DistributionUrlKey));
    }

    public int EvaluateGradleVersionInUse(string baseDirectory)
    {
        var distributionUrl = GetDistributionUrlEntry(baseDirectory).Url;
        if (string.IsNullOrWhiteSpace(distributionUrl))
            throw new PrerequisiteException(
                $"Cannot find the Gradle wrapper distribution URL inside the directory {baseDirectory}",
                ResolvingModuleType.Gradle);

        var result = LazyGradleVersionRegex.Value.Match(distributionUrl);
        // A URL without a hyphen-digit run before ".zip" gives 0 instead of throwing.
        if (!result.Success || result.Groups[VersionGroupKey] is not { Success: true } versionGroup) return 0;

        return int.Parse(versionGroup.Value);
    }

    /// <summary>
    /// The whole file is read and rewritten. The index must fall within the file's lines, or the
    /// array assignment throws.
    /// </summary>
    public void ReplaceLine(string basePath, string text, int index)
    {
        var lines = ReadLines(basePath);
        lines[index] = text;
        WriteLines(basePath, lines);
    }

    private string[] ReadLines(string basePath)
    {
        return fileSystem.File.ReadAllLines(fileSystem.Path.Combine(basePath, WrapperPropertiesPath));
    }

    private void WriteLines(string basePath, IEnumerable<string> lines)
    {
        fileSystem.File.WriteAllLines(fileSystem.Path.Combine(basePath, WrapperPropertiesPath), lines);
    }
}
