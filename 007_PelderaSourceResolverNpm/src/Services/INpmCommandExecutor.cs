using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Npm.Services;

/// <summary>
/// Runs npm. A failing query throws PrerequisiteException carrying npm's error output; a failing
/// install throws InstallDependenciesFailureException.
/// </summary>
public interface INpmCommandExecutor : IExecutionEnvironmentInfoCommandExecutor
{
    Task<Version> NpmVersion(string tool);
    Task<string> GetPackageLockFolder(string tool, string workingDirectory);
    Task<bool> GetPackageLockConfigValue(string tool, string workingDirectory);
    Task InstallDependencies(string workingDirectory, string command, IDictionary<string, string> environmentVariables, ExecutionEnvironment executionEnvironment);
    Task<string> ListDependencies(string workingDirectory, string command, IDictionary<string, string> environmentVariables, ExecutionEnvironment executionEnvironment);
}
