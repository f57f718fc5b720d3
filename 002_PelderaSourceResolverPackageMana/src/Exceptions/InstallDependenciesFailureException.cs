/*
 * An install command failed; the manifest's result reports FailedResolution, with the command, its
 * error and its output attached.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

public sealed class InstallDependenciesFailureException(string message, ResolvingModuleType resolvingModuleType,
    string command, string error, string output)
    : PackageManagerException(message, resolvingModuleType, DependencyResolverStatus.FailedResolution, command, error, output);
