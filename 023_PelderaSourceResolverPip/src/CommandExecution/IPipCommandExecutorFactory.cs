using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Pip.CommandExecution;

internal interface IPipCommandExecutorFactory
{
    /// <summary>
    /// The executor for the first Python version, by priority, that is installed; null when none is.
    /// </summary>
    Task<IPipCommandExecutor?> Create(string baseDirectory, IEnumerable<string> relativeFilePaths,
        IEnumerable<PythonVersion> versionsByPriority);
}
