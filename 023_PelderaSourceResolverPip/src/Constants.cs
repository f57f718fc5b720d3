/*
 * Shared pip constants: the file-name patterns that mark requirements files and setuptools
 * manifests, and the table mapping each supported Python version to its interpreter command and
 * the execution environment its commands run in.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Pip;

public static class Constants
{
    public static readonly ScanFilePattern PipRequirementsScanPattern =
        new("requirements.txt,requirements-*.txt,requirement.txt,requirement-*.txt");

    public static readonly ScanFilePattern PipSetupToolsScanPattern = new("pyproject.toml,setup.cfg,setup.py");

    /// <summary>
    /// The interpreter each Python version is run with, and the environment its commands run in.
    /// </summary>
    public static readonly IReadOnlyDictionary<PythonVersion, (string Command, ExecutionEnvironment Environment)> Pythons =
        new Dictionary<PythonVersion, (string, ExecutionEnvironment)>
        {
            // Both PipCommandExecutor and its factory index this table directly, so any
            // PythonVersion passed to either must have an entry here.
            [PythonVersion.Python2] = ("python2", ExecutionEnvironment.PipPython27),
            [PythonVersion.Python3] = ("python3", ExecutionEnvironment.PipPython311)
        };
}
