namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

/// <summary>
/// A change to the project that may let a failed Gradle run succeed when retried.
/// </summary>
public interface IFallback
{
    void Apply();
}
