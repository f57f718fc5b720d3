/*
 * Builds pip and Python command lines for a single interpreter and runs them through
 * ICommandExecutor in that interpreter's execution environment. Constants.Pythons maps the version
 * to both the interpreter and the environment. Install and graph commands use the venv's own
 * bin/python, so packages go into the venv; venv creation and the version probe use the bare
 * interpreter command. Run logs each command and turns a failed result into a
 * PackageManagerException that carries stderr and stdout, so any result it returns succeeded.
 * GetExecutionEnvironmentInfo instead logs a failure and returns empty versions.
 */
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Pip.CommandExecution;

internal sealed class PipCommandExecutor : IPipCommandExecutor
{
    private const string PackageManager = "Pip";

    private readonly ICommandExecutor _commandExecutor;
    private readonly IExtendedLogger _logger;
    private readonly IScanArgumentsProvider _scanArgumentsProvider;
    private readonly string _python;
    private readonly ExecutionEnvironment _executionEnvironment;

    public PipCommandExecutor(ICommandExecutor commandExecutor, IExtendedLogger logger,
        IScanArgumentsProvider scanArgumentsProvider, PythonVersion pythonVersion = PythonVersion.Python3)
    {
        _commandExecutor = commandExecutor;
        _logger = logger;
        _scanArgumentsProvider = scanArgumentsProvider;
        (_python, _executionEnvironment) = Constants.Pythons[pythonVersion];
    }

    public async Task<ExecutionEnvironmentInfo> GetExecutionEnvironmentInfo(ExecutionEnvironment executionEnvironment)
    {
        // FirstOrDefault over value tuples returns a default tuple whose Command is null when no
        // entry has this environment, and ?? then falls back to this executor's interpreter. For
        // example, PipPython27 gives python2.
        var python = Constants.Pythons.Values.FirstOrDefault(p => p.Environment == executionEnvironment).Command ?? _python;
        var command = $"{python} -m pip --version";
        // Unlike Run, this uses an empty working directory and an argument-less
        // CommandExecutionTimeout, and it does not throw on failure.
        var result = await _commandExecutor.ExecuteCommand(new CommandRequest(string.Empty, command, executionEnvironment),
            new CommandExecutionTimeout());
        if (!result.Success)
        {
            _logger.PackageManagerExecutingCommandFailed(PackageManager, command);
        }

        // "pip 23.0.1 from /usr/lib/python3/dist-packages/pip (python 3.11)"; a failed command gives empty versions.
        var match = Regex.Match(result.Success ? result.Output : string.Empty, @"^pip (\S+) .*\(python (\S+)\)");
        // When the output does not match, both groups are empty strings, so the pip and Python
        // versions are recorded as empty rather than raising an error.
        return ExecutionEnvironmentInfo.Empty.WithPackageManagerInfo(PackageManager, match.Groups[1].Value)
            .WithPackageManagerInfo("Python", match.Groups[2].Value);
    }

    // Global site packages let a preinstalled pipdeptree and graphviz satisfy their installs without an index; the
    // graph parser keeps only what the manifest pulls in, so other global packages are not reported.
    public Task CreateVirtualEnv(string venvPath, string workingDirectory) =>
        Run(workingDirectory, $"{_python} -m venv --system-site-packages \"{venvPath}\"", null);

    public Task InstallPipDependencyTreeModule(IDictionary<string, string>? env, string venvPath, string baseDirectory) =>
        Run(baseDirectory, $"{Pip(venvPath)} install pipdeptree{Pinned(GetScanArguments()?.PipDepTreeVersion)}", env);

    public Task InstallGraphvizModule(IDictionary<string, string>? env, string venvPath, string baseDirectory) =>
        Run(baseDirectory, $"{Pip(venvPath)} install graphviz{Pinned(GetScanArguments()?.GraphvizVersion)}", env);

    public Task InstallRequirementsFile(IDictionary<string, string>? env, string additionalParameters, string manifestFilePath,
        string baseDirectory, string venvPath) =>
        Run(baseDirectory, $"{Pip(venvPath)} install -r \"{manifestFilePath}\" {additionalParameters}", env);

    /// <summary>
    /// Installs a setup.py or pyproject.toml project; the output is pip's JSON report of what it installed.
    /// </summary>
    public Task<CommandResult> InstallProject(IDictionary<string, string>? env, string additionalParameters,
        string projectDirectory, string venvPath) =>
        Run(projectDirectory, $"{Pip(venvPath)} install --quiet --report - \"{projectDirectory}\" {additionalParameters}", env);

    /// <summary>
    /// Installs each requirement on its own, with its flags, in an inner shell (the ids come quoted for it). A
    /// requirement that fails is written to stderr, one per line, and makes the command fail.
    /// </summary>
    public Task ExecuteScriptCommand(IDictionary<string, string>? env, IDictionary<string, string> requirementsFlags,
        string additionalParameters, string workingDirectory, string venvPath, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The whole script is passed in double quotes to bash -c, so the quotes around the pip
        // path are escaped. Each install puts the requirement's flags (Value) before
        // additionalParameters and the requirement itself (Key). A failing install's stderr is
        // discarded, its key is echoed to stderr, and s is set to 1. With two requirements where
        // only the second fails, stderr holds that key and the script exits with 1.
        var installs = requirementsFlags.Select(requirement =>
            $"{Pip(venvPath).Replace("\"", "\\\"")} install {requirement.Value} {additionalParameters} {requirement.Key} 2>/dev/null || {{ echo {requirement.Key} >&2; s=1; }}");
        // The script ends by exiting with s, which makes Run see the command fail whenever at
        // least one install failed.
        return Run(workingDirectory, $"bash -c \"s=0; {string.Join("; ", installs)}; exit \\$s\"", env);
    }

    /// <summary>
    /// pipdeptree's JSON: every package of the environment with the packages it requires.
    /// </summary>
    public Task<CommandResult> GenerateDependencyGraph(string venvPath, string baseDirectory, IDictionary<string, string>? env) =>
        Run(baseDirectory, $"\"{Path.Combine(venvPath, "bin", "python")}\" -m pipdeptree --json", env);

    /// <summary>
    /// A null env is replaced by an empty dictionary, and every command runs in this executor's
    /// execution environment.
    /// </summary>
    private async Task<CommandResult> Run(string workingDirectory, string command, IDictionary<string, string>? env)
    {
        _logger.PackageManagerExecutingCommand(PackageManager, command);
        var result = await _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command,
            env ?? new Dictionary<string, string>(), _executionEnvironment));
        if (!result.Success)
        {
            _logger.PackageManagerExecutingCommandFailed(PackageManager, command);
            throw new PackageManagerException($"'{command}' failed: {result.Error}", ResolvingModuleType.LanguageScript,
                DependencyResolverStatus.FailedResolution, command, result.Error, result.Output);
        }

        return result;
    }

    /// <summary>
    /// Points at the venv's bin/python, quoted so that a venv path containing spaces stays a single
    /// argument.
    /// </summary>
    private static string Pip(string venvPath) => $"\"{Path.Combine(venvPath, "bin", "python")}\" -m pip";

    private static string Pinned(string? version) => string.IsNullOrEmpty(version) ? string.Empty : "==" + version;

    private ScanArguments? GetScanArguments() => _scanArgumentsProvider.GetScanArguments() as ScanArguments;
}
