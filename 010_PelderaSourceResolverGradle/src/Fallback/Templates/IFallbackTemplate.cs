using Peldera.SourceResolver.Gradle.Models;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

/// <summary>
/// Rewrites the build in workingDirectory, whose build.gradle holds fileContent, and its modules'
/// build files (relative to projectDirectory) into a project Gradle can report on.
/// </summary>
public interface IFallbackTemplate
{
    Task ApplyTemplate(string projectDirectory, string workingDirectory, string fileContent, IEnumerable<GradleModule> modules);
}
