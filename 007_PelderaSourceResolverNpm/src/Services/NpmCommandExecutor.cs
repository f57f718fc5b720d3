/*
 * Runs npm and Lerna commands through the shared command executor, logging each command and each
 * failure under the Npm name. Queries for the version, prefix and package-lock setting run in the
 * Npm7 environment with no extra variables. They trim the output and throw PrerequisiteException
 * on failure. Install and list run in the caller's environment with its variables and throw their
 * own exceptions. Environment info never throws and reports an empty version instead.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Npm.Services;

public sealed class NpmCommandExecutor : INpmCommandExecutor
{
    private const string PackageManager = "Npm";
    private readonly IExtendedLogger _logger;
    private readonly ICommandExecutor _commandExecutor;

    public NpmCommandExecutor(IExtendedLogger logger, ICommandExecutor commandExecutor)
    {
        _logger = logger;
        _commandExecutor = commandExecutor;
    }

    /// <summary>
    /// Reports the version of the environment's own tool, npm or lerna; empty when it does not run.
    /// </summary>
    public async Task<ExecutionEnvironmentInfo> GetExecutionEnvironmentInfo(ExecutionEnvironment executionEnvironment)
    {
        // The tool is the environment's Env lowercased, run from an empty working directory.
        var command = $"{executionEnvironment.Env.ToLower()} --version";
        var result = await Execute(string.Empty, command, new Dictionary<string, string>(), executionEnvironment);
        return ExecutionEnvironmentInfo.Empty.WithPackageManagerInfo(executionEnvironment.Env, result.Success ? result.Output.Trim() : string.Empty);
    }

    /// <summary>
    /// Version.Parse needs dotted output such as 8.19.2, which Query has already trimmed; any other
    /// text makes it throw.
    /// </summary>
    public async Task<Version> NpmVersion(string tool) => Version.Parse(await Query(string.Empty, $"{tool} --version"));

    /// <summary>
    /// The folder npm works in for this directory; inside a workspace it is the workspace root.
    /// </summary>
    public Task<string> GetPackageLockFolder(string tool, string workingDirectory) => Query(workingDirectory, $"{tool} prefix");

    /// <summary>
    /// bool.Parse accepts only true or false, in any case; any other output of the config query
    /// throws.
    /// </summary>
    public async Task<bool> GetPackageLockConfigValue(string tool, string workingDirectory) =>
        bool.Parse(await Query(workingDirectory, $"{tool} config get package-lock"));

    public async Task InstallDependencies(string workingDirectory, string command, IDictionary<string, string> environmentVariables, ExecutionEnvironment executionEnvironment)
    {
        var result = await Execute(workingDirectory, command, environmentVariables, executionEnvironment);
        // Both the error and the standard output go into the exception, along with the command
        // that failed.
        if (!result.Success)
            throw new InstallDependenciesFailureException("Failed to install npm dependencies", ResolvingModuleType.Npm, command, result.Error, result.Output);
    }

    public async Task<string> ListDependencies(string workingDirectory, string command, IDictionary<string, string> environmentVariables, ExecutionEnvironment executionEnvironment)
    {
        var result = await Execute(workingDirectory, command, environmentVariables, executionEnvironment);
        if (!result.Success)
            throw new PackageManagerException("Failed to list npm dependencies", ResolvingModuleType.Npm, DependencyResolverStatus.FailedResolution, command, result.Error, result.Output);
        // The raw JSON text is returned untrimmed for the caller to parse.
        return result.Output;
    }

    private async Task<string> Query(string workingDirectory, string command)
    {
        // Queries always use the Npm7 environment, whatever environment the caller resolves in.
        var result = await Execute(workingDirectory, command, new Dictionary<string, string>(), ExecutionEnvironment.Npm7);
        if (!result.Success)
            throw new PrerequisiteException($"'{command}' failed: {result.Error}", ResolvingModuleType.Npm, error: result.Error);
        // Trimming drops the trailing newline, which would otherwise break the version, boolean
        // and path results.
        return result.Output.Trim();
    }

    private async Task<CommandResult> Execute(string workingDirectory, string command, IDictionary<string, string> environmentVariables, ExecutionEnvironment executionEnvironment)
    {
        // Every command is logged before it runs and again on failure. The result is returned
        // either way, so each caller decides whether to throw.
        _logger.PackageManagerExecutingCommand(PackageManager, command);
        var result = await _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command, environmentVariables, executionEnvironment));
        if (!result.Success) _logger.PackageManagerExecutingCommandFailed(PackageManager, command);
        return result;
    }
}
