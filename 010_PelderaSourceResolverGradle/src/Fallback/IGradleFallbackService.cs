using Peldera.SourceResolver.Gradle.Models;

namespace Peldera.SourceResolver.Gradle.Fallback;

/// <summary>
/// Writes a substitute project into projectDirectory from the build in workingDirectory, for when
/// that build cannot run.
/// </summary>
public interface IGradleFallbackService
{
    Task GenerateFallbackProject(string projectDirectory, string workingDirectory, IEnumerable<GradleModule> modules);
    Task GenerateFallbackMaven(string projectDirectory, string workingDirectory, IEnumerable<GradleModule> modules);
    Task<bool> IsAndroidProject(string workingDirectory);
}
