namespace Peldera.SourceResolver.Infrastructure;

/// <summary>
/// The kind of dependency a manifest declares; each resolve option carries one.
/// </summary>
public enum DependencyType
{
    Unknown,
    Manifest,
    Npm,
    Pip,
    Pub,
    CocoaPods,
    Gradle
}
