namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

/// <summary>
/// What a package manager needs is missing, such as its tool or its wrapper's settings.
/// </summary>
public sealed class PrerequisiteException(string message, ResolvingModuleType resolvingModuleType,
    DependencyResolverStatus status = DependencyResolverStatus.RequirementsNotMet, string error = "")
    : PackageManagerException(message, resolvingModuleType, status, error: error);
