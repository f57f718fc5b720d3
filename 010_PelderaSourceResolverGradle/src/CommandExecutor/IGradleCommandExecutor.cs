using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Gradle.CommandExecutor;

/// <summary>
/// Adds the dependencies report of a build and its modules to the environment-info contract.
/// </summary>
public interface IGradleCommandExecutor : IExecutionEnvironmentInfoCommandExecutor
{
    Task<string> GetDependenciesReport(string baseDirectory, string workingDirectory, IEnumerable<GradleModule> modules);
}
