/*
 * Prepares fallback build files for a Gradle project by reading `build.gradle` from the working
 * directory and passing its text to one of three keyed templates. The project path first strips
 * proxy lines from `gradle.properties`. It then picks the Android template when any build-file
 * line contains "android", and the common template otherwise. The Maven path skips the properties
 * file and always uses the Maven template. Templates are resolved once at construction, and every
 * file call uses the scan cancellation token fetched at that time.
 */
using Autofac.Features.Indexed;
using System.IO.Abstractions;
using Peldera.SourceResolver.Gradle.Fallback.Templates;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Gradle.Fallback;

public sealed class GradleFallbackService(
    IIndex<string, IFallbackTemplate> fallbackTemplates, 
    IFileSystem fileSystem,
    ICancellationTokenProvider cancellationTokenProvider)
    : IGradleFallbackService
{
    private readonly IFileSystem _fileSystem = fileSystem;
    /// <summary>
    /// Templates are looked up by their class names, so each of these three names must be a
    /// registered key in the index.
    /// </summary>
    private readonly IFallbackTemplate _commonTemplate = fallbackTemplates[nameof(CommonTemplate)];
    private readonly IFallbackTemplate _androidTemplate = fallbackTemplates[nameof(AndroidTemplate)];
    private readonly IFallbackTemplate _mavenTemplate = fallbackTemplates[nameof(MavenTemplate)];
    private readonly CancellationTokenContext _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();

    public async Task GenerateFallbackProject(string projectDirectory, string workingDirectory, IEnumerable<GradleModule> modules)
    {
        // The raw lines are kept for the Android check, while the templates receive the same lines
        // joined with '\n'.
        var fileLines = await GetFileContent(workingDirectory);
        var fileContent = string.Join('\n', fileLines);

        var propertiesFile = _fileSystem.Path.Combine(workingDirectory, "gradle.properties");
        // The properties file is cleaned in place before any template runs, so the template sees
        // the project without those proxy settings.
        await RemoveProxyFromPropertiesFile(propertiesFile);

        if (IsAndroidProject(fileLines))
        {
            await _androidTemplate.ApplyTemplate(projectDirectory, workingDirectory, fileContent, modules);
        }
        else 
        {
            await _commonTemplate.ApplyTemplate(projectDirectory, workingDirectory, fileContent, modules);
        }
    }

    public async Task GenerateFallbackMaven(string projectDirectory, string workingDirectory,
        IEnumerable<GradleModule> modules)
    {
        var fileLines = await GetFileContent(workingDirectory);
        var fileContent = string.Join('\n', fileLines);

        await _mavenTemplate.ApplyTemplate(projectDirectory, workingDirectory, fileContent, modules);
    }

    private async Task<string[]> GetFileContent(string workingDirectory)
    {
        var fullPathBuildFile = _fileSystem.Path.Combine(workingDirectory, "build.gradle");
        return await _fileSystem.File.ReadAllLinesAsync(fullPathBuildFile, _cancellationToken.ScanCombinedCancellationToken);
    }

    private async Task RemoveProxyFromPropertiesFile(string propertiesFile)
    {
        // A missing `gradle.properties` is not an error; nothing is created or written in that
        // case.
        if (_fileSystem.File.Exists(propertiesFile))
        {
            IEnumerable<string> lineList = await _fileSystem.File.ReadAllLinesAsync(propertiesFile, _cancellationToken.ScanCombinedCancellationToken);
            // The match is case-insensitive and anywhere in the line, so any key, value or comment
            // containing "proxy" is dropped. The filter is lazy and only runs while the lines are
            // written back.
            lineList = lineList.Where(x => !x.ToLower().Contains("proxy"));
            await _fileSystem.File.WriteAllLinesAsync(propertiesFile, lineList, _cancellationToken.ScanCombinedCancellationToken);
        }
    }

    /// <summary>
    /// The public overload reads `build.gradle` itself and applies the same line test as
    /// `GenerateFallbackProject`.
    /// </summary>
    public async Task<bool> IsAndroidProject(string workingDirectory)
    {
        return IsAndroidProject(await GetFileContent(workingDirectory));
    }

    /// <summary>
    /// The match is case-sensitive, so a line containing only "Android" does not count.
    /// </summary>
    private static bool IsAndroidProject(IEnumerable<string> fileContent) =>
        fileContent.Any(lineContent => lineContent.Contains("android"));
}
