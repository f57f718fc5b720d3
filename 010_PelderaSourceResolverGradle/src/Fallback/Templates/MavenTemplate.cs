using System.IO.Abstractions;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

/// <summary>
/// Replaces the build's own repositories with the local Maven repository and Maven Central.
/// </summary>
public sealed class MavenTemplate(IFileSystem fileSystem) : FallbackTemplate(fileSystem)
{
    protected override string Header => JavaHeader;

    protected override string Repositories(string buildFileContent) => "repositories {\nmavenLocal()\nmavenCentral()\n}";
}
