/*
 * Turns the Gradle files found by the scan into builds, recording for each one the manifest to
 * resolve and its module list. Settings files are handled first, so their folders are known before
 * the standalone build files are checked against them. Modules are read from the quoted names on
 * include lines and then filtered by the scan's include and ignore lists. All matching files are
 * stored, and the whole step is timed per package manager.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.Infra;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

namespace Peldera.SourceResolver.Gradle;

/// <summary>
/// Each settings.gradle makes a build of its folder, resolved through the root build.gradle (or the
/// settings file when there is none) with the projects it includes as modules. A build.gradle
/// outside every such folder is a build of its own, without modules.
/// </summary>
public sealed class GradleResolveOptionsAnalyzer(
    IFileSystem fileSystem,
    IScanArgumentsProvider scanArgumentsProvider,
    IStoreScanFiles storeScanFiles,
    IExecutionTimeCollector executionTimeCollector) : IResolveOptionsAnalyzer
{
    // include ':app', ':lib' or include("app"): every quoted name on an include line.
    private static readonly Regex IncludeLine = new(@"^\s*include\b(.*)$", RegexOptions.Multiline);
    /// <summary>
    /// Matches a single- or double-quoted name; inner colons are kept, so ':lib:core' yields
    /// ":lib:core".
    /// </summary>
    private static readonly Regex QuotedName = new(@"['""]([^'""]+)['""]");

    public bool IsQuickAnalyzer => false;

    public Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths,
        string baseDirectory) =>
        executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            "ResolveOptionsAnalyzerPM",
            new Dictionary<string, string> { { "PackageManager", nameof(DependencyType.Gradle) } });

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        var configuration = new DependencyResolutionConfiguration();
        var scanArguments = (ScanArguments)scanArgumentsProvider.GetScanArguments();
        // Only files named build.gradle or settings.gradle are kept, compared without regard to
        // case; any other path is ignored.
        var files = relativeFilePaths.Where(path => IsNamed(path, Constants.BuildFileName) || IsNamed(path, Constants.SettingsFileName)).ToList();
        var buildDirectories = new List<string>();

        foreach (var settingsFile in files.Where(path => IsNamed(path, Constants.SettingsFileName)))
        {
            // A settings file at the scan root gives an empty directory, and IsInside treats an
            // empty directory as containing every path.
            var directory = fileSystem.Path.GetDirectoryName(settingsFile) ?? string.Empty;
            var settings = await fileSystem.File.ReadAllTextAsync(fileSystem.Path.Combine(baseDirectory, settingsFile));
            // Example: "include ':app', 'lib:core'" in folder "x" gives ":app" with
            // "x/app/build.gradle" and ":lib:core" with "x/lib/core/build.gradle". An empty
            // include list lets every name through, and the ignore list is applied after it.
            var modules = IncludeLine.Matches(settings)
                .SelectMany(line => QuotedName.Matches(line.Groups[1].Value))
                .Select(name => name.Groups[1].Value.TrimStart(':'))
                .Where(name => (scanArguments.GradleModulesToInclude.IsNullOrEmpty() || IsListed(scanArguments.GradleModulesToInclude, name)) &&
                               !IsListed(scanArguments.GradleModulesToIgnore, name))
                .Select(name => new GradleModule(":" + name, fileSystem.Path.Combine(directory,
                    name.Replace(':', fileSystem.Path.DirectorySeparatorChar), Constants.BuildFileName)))
                .ToList();
            var rootBuildFile = fileSystem.Path.Combine(directory, Constants.BuildFileName);
            // The key is the root build file when the scan found it under exactly that spelling,
            // and the settings file otherwise.
            configuration.FileResolveConfigurations.Add(files.Contains(rootBuildFile) ? rootBuildFile : settingsFile,
                new GradleResolveOptions(modules));
            buildDirectories.Add(directory);
        }

        // A build file inside a settings folder is never keyed on its own, even when no include
        // line names it; a root settings file therefore claims every build file.
        foreach (var buildFile in files.Where(path => IsNamed(path, Constants.BuildFileName) &&
                                                      !buildDirectories.Any(directory => IsInside(path, directory))))
            configuration.FileResolveConfigurations.Add(buildFile, new GradleResolveOptions([]));

        // Every Gradle file is stored, including module build files that received no entry of
        // their own.
        await storeScanFiles.Store(baseDirectory, scanArguments, files);
        return configuration;
    }

    private bool IsNamed(string path, string fileName) => fileSystem.Path.GetFileName(path).EqualsIgnoreCase(fileName);

    /// <summary>
    /// The appended separator stops folder "app" from claiming "application/build.gradle", while
    /// "app/build.gradle" still counts as inside.
    /// </summary>
    private bool IsInside(string path, string directory) =>
        directory.Length == 0 || path.StartsWith(directory + fileSystem.Path.DirectorySeparatorChar);

    /// <summary>
    /// Leading colons are dropped from listed names, so ":app" and "app" both match the trimmed
    /// module name "app".
    /// </summary>
    private static bool IsListed(IEnumerable<string> modules, string name) =>
        modules.Any(module => module.TrimStart(':').EqualsIgnoreCase(name));
}
