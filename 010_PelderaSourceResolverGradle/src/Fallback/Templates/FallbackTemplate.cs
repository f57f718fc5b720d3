using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.Gradle.Models;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

/// <summary>
/// Keeps only the repositories and dependencies blocks of each build file, so plugins, android
/// settings and tasks that stop the build from running are gone. Every project gets the header,
/// and settings.gradle is written anew with the modules.
/// </summary>
public abstract class FallbackTemplate(IFileSystem fileSystem) : IFallbackTemplate
{
    protected const string JavaHeader = "apply plugin: 'java-library'";

    protected abstract string Header { get; }

    protected virtual string Repositories(string buildFileContent) => Blocks(buildFileContent, "repositories");

    public async Task ApplyTemplate(string projectDirectory, string workingDirectory, string fileContent,
        IEnumerable<GradleModule> modules)
    {
        await fileSystem.File.WriteAllTextAsync(fileSystem.Path.Combine(workingDirectory, Constants.BuildFileName),
            $"allprojects {{\n{Header}\n{Repositories(fileContent)}\n}}\n{Blocks(fileContent, "dependencies")}\n");
        await fileSystem.File.WriteAllLinesAsync(fileSystem.Path.Combine(workingDirectory, Constants.SettingsFileName),
            modules.Select(module => $"include '{module.Name}'"));

        foreach (var module in modules)
        {
            var buildFile = fileSystem.Path.Combine(projectDirectory, module.ManifestFile);
            var content = fileSystem.File.Exists(buildFile) ? await fileSystem.File.ReadAllTextAsync(buildFile) : string.Empty;
            fileSystem.Directory.CreateDirectory(fileSystem.Path.GetDirectoryName(buildFile)!);
            await fileSystem.File.WriteAllTextAsync(buildFile, $"{Repositories(content)}\n{Blocks(content, "dependencies")}\n");
        }
    }

    /// <summary>
    /// Every "name { ... }" block with its braces balanced, leaving out the buildscript block, whose
    /// dependencies are the build's own classpath.
    /// </summary>
    private static string Blocks(string content, string name)
    {
        var buildscript = Regex.Match(content, @"\bbuildscript\s*\{");
        if (buildscript.Success)
            content = content.Remove(buildscript.Index, BlockEnd(content, buildscript) - buildscript.Index);

        return string.Join('\n', Regex.Matches(content, $@"\b{name}\s*\{{")
            .Select(block => content[block.Index..BlockEnd(content, block)]));
    }

    private static int BlockEnd(string content, Match blockStart)
    {
        var index = blockStart.Index + blockStart.Length;
        for (var depth = 1; index < content.Length && depth > 0; index++)
            depth += content[index] switch { '{' => 1, '}' => -1, _ => 0 };

        return index;
    }
}
