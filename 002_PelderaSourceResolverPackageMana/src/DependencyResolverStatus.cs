namespace Peldera.SourceResolver.PackageManagersDomain;

/// <summary>
/// How the resolution of one manifest ended; only FullResults and ShouldNotBeResolved count as
/// complete.
/// </summary>
public enum DependencyResolverStatus
{
    FullResults,
    PartialSuccess,
    FailedResolution,
    ShouldNotBeResolved,
    SkippedNotAssigned,
    NotFound,
    Ignored,
    FiltersDependencies,
    RequirementsNotMet,
    MismatchedLanguageVersions,
    FedrampUnsupportedEnvironment,
    MissingEnvironmentNpm,
    MissingEnvironmentPip,
    MissingEnvironmentCocoa,
    MissingEnvironmentGradle
}
