/*
 * Operations the pip resolvers run against one chosen Python interpreter: creating a virtual
 * environment, installing the pipdeptree and graphviz helpers, installing a requirements file, a
 * project, or requirements one at a time, and printing the dependency graph. Only InstallProject
 * and GenerateDependencyGraph return the command result, and callers parse its output.
 */
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Pip.CommandExecution;

/// <summary>
/// Runs pip for one Python interpreter; every install goes into the given virtual environment.
/// </summary>
internal interface IPipCommandExecutor : IExecutionEnvironmentInfoCommandExecutor
{
    /// <summary>
    /// This method takes no env, so the venv is created without proxy variables.
    /// </summary>
    Task CreateVirtualEnv(string venvPath, string workingDirectory);
    Task InstallPipDependencyTreeModule(IDictionary<string, string>? env, string venvPath, string baseDirectory);
    Task InstallGraphvizModule(IDictionary<string, string>? env, string venvPath, string baseDirectory);
    Task InstallRequirementsFile(IDictionary<string, string>? env, string additionalParameters, string manifestFilePath,
        string baseDirectory, string venvPath);
    Task<CommandResult> InstallProject(IDictionary<string, string>? env, string additionalParameters, string projectDirectory,
        string venvPath);
    Task ExecuteScriptCommand(IDictionary<string, string>? env, IDictionary<string, string> requirementsFlags,
        string additionalParameters, string workingDirectory, string venvPath, CancellationToken cancellationToken);
    Task<CommandResult> GenerateDependencyGraph(string venvPath, string baseDirectory, IDictionary<string, string>? env);
}
