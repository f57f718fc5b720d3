/*
 * Enumerates the outcomes a manifest's result can report; the exceptions in this domain set
 * FailedResolution or, by default, RequirementsNotMet.
 */
namespace Peldera.SourceResolver.PackageManagersDomain;

/// <summary>
/// How the resolution of one manifest ended.
/// </summary>
public enum DependencyResolverStatus
{
    /// <summary>
    /// As the first member this is the default, so DependencyResolutionService reports it after a
    /// reset until another status is set.
    /// </summary>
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
