using System.IO.Abstractions;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

/// <summary>
/// Adds the configurations the Android plugin would create, so their dependencies stay readable.
/// </summary>
public sealed class AndroidTemplate(IFileSystem fileSystem) : FallbackTemplate(fileSystem)
{
    protected override string Header => JavaHeader + "\n['androidTestImplementation', 'debugImplementation', " +
                                        "'releaseImplementation', 'kapt'].each { configurations.maybeCreate(it) }";
}
