/*
 * This is the fallback template for non-Android builds; its header only applies the java-library
 * plugin.
 */
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

public sealed class CommonTemplate(IFileSystem fileSystem) : FallbackTemplate(fileSystem)
{
    protected override string Header => JavaHeader;
}
