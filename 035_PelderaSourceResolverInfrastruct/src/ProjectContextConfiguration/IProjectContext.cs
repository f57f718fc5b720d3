using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

/// <summary>
/// The scanned project: its folder, its arguments, where its temporary files go, and values that
/// steps of the scan attach to it.
/// </summary>
public interface IProjectContext
{
    string ProjectPath { get; }
    string TemporaryFilesPath { get; }
    IScanArguments ScanArguments { get; }
    IPrivateDependencyInfo PrivateDependencyInfo { get; }

    void Deconstruct(out string projectPath, out IScanArguments scanArguments);

    void AddOrUpdateContextValue<T>(string key, Func<T> addValue, Func<T, T> updateValue);
}
