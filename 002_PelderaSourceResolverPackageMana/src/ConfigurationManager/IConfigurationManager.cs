using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager;

/// <summary>
/// A package manager's configuration file and the execution environments it configures.
/// </summary>
public interface IConfigurationManager
{
    IEnumerable<ExecutionEnvironment> GetPackageManagerExecutionEnvironments();
    string GetPackageManagerConfigurationFile();
}
