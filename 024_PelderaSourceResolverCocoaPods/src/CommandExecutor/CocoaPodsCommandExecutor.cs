/*
 * Runs the CocoaPods command-line tool through the shared command executor. One version query
 * serves both the availability check and the environment report, and an install run writes the
 * Podfile lock into a project directory. Proxy settings and extra CocoaPods arguments come from
 * the scan arguments fetched in the constructor. A failed version query is logged and yields null,
 * while a failed install throws.
 */
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.CocoaPods.CommandExecutor;

public sealed class CocoaPodsCommandExecutor : ICocoaPodsCommandExecutor
{
    private readonly IExtendedLogger _logger;
    private readonly IProxyBuilder _proxyBuilder;
    private readonly ICommandExecutor _commandExecutor;
    private readonly IScanArguments _scanArguments;

    private const string InstallCommand = "pod install --allow-root {0}";
    private const string CheckAvailable = "pod --version --allow-root";

    private const string PackageManager = "CocoaPods";

    public CocoaPodsCommandExecutor(
        IExtendedLogger logger, 
        ICommandExecutor commandExecutor, 
        IProxyBuilder proxyBuilder, IScanArgumentsProvider scanArgumentsProvider)
    {
        _logger = logger;
        _proxyBuilder = proxyBuilder;
        _commandExecutor = commandExecutor;
        // Scan arguments are fetched once here and reused by every install run.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }
    
    public async Task<ExecutionEnvironmentInfo> GetExecutionEnvironmentInfo(ExecutionEnvironment executionEnvironment)
    {
        var version = await GetToolVersionOutput(executionEnvironment, PackageManager, CheckAvailable);
        // A null output means the version command failed, so the version is reported as an empty
        // string instead of being parsed.
        var packageManagerVersion = version != null
            ? ToolVersionParser.ParseToolVersion(_logger, PackageManager, version)
            : string.Empty;

        return ExecutionEnvironmentInfo.Empty.WithPackageManagerInfo(PackageManager, packageManagerVersion);
    }
    
    public async Task<bool> IsCocoaPodsAvailable()
    {
        // Availability depends only on whether the version command succeeds in the CocoaPods
        // environment; its output is not parsed here.
        var version = await GetToolVersionOutput(ExecutionEnvironment.CocoaPods, PackageManager, CheckAvailable);
        return version != null;
    }
    
    public async Task GeneratePodfileLock(string workingDirectory)
    {
        var env = new Dictionary<string, string>();
        // When a proxy URL is built, each proxy variable name listed in the constants is set to
        // that same URL.
        var proxyUrl = _proxyBuilder.GetProxy(_scanArguments.Proxies);
        if (!string.IsNullOrEmpty(proxyUrl))
        {
            env.AddRange(Constants.ProxyEnvVarsNames.ToDictionary(proxyEnvVarName => proxyEnvVarName, _ => proxyUrl));
        }

        // Forces an English UTF-8 locale for the pod process.
        env["LC_ALL"] = "en_US.UTF-8";
        
        // Extra CocoaPods arguments, if configured, go after --allow-root; when none exist, pods
        // is null and string.Format inserts nothing, giving "pod install --allow-root ".
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.CocoaPods, out var pods);
        var command = string.Format(InstallCommand, pods);
        var result = await _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command, env, ExecutionEnvironment.CocoaPods));

        // Any non-zero exit code counts as failure, and both the error and output streams are
        // attached to the exception.
        if (result.ExitCode != 0)
        {
            throw new InstallDependenciesFailureException(
                "Failed to generate Podfile.lock",
                ResolvingModuleType.CocoaPods,
                InstallCommand,
                result.Error,
                result.Output);
        }
    }
    
     /// <summary>
     /// Runs the command with an empty working directory and a default timeout, then returns the
     /// raw output on success. On failure it logs and returns null; tool is used only in the log
     /// messages.
     /// </summary>
     private async Task<string?> GetToolVersionOutput(
        ExecutionEnvironment executionEnvironment,
        string packageManager,
        string command,
        string? tool = null)
    {
        _logger.PackageManagerExecutingCommand(packageManager, command, tool);

        var commandResult = await _commandExecutor.ExecuteCommand(
            new CommandRequest(string.Empty, command, executionEnvironment),
            new CommandExecutionTimeout()
        );

        if (commandResult.Success)
        {
            return commandResult.Output;
        }

        _logger.PackageManagerExecutingCommandFailed(packageManager, command, tool);
        return null;
    }
}
