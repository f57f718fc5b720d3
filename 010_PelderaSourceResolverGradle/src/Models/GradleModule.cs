namespace Peldera.SourceResolver.Gradle.Models;

/// <summary>
/// A project included from settings.gradle: Name is its Gradle path (":app"), ManifestFile its
/// build.gradle relative to the scanned folder.
/// </summary>
public sealed record GradleModule(string Name, string ManifestFile);
