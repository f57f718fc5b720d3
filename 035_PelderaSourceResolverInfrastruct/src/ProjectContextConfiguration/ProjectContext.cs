/*
 * A scan's project context: fixed paths and arguments, plus a thread-safe bag of named values that
 * steps add to or update. Its Dispose walks that bag.
 */
using System.Collections.Concurrent;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

/// <summary>
/// Disposing the context disposes the values attached to it, e.g. the scan's temporary folder.
/// </summary>
public sealed class ProjectContext : IProjectContext, IDisposable
{
    /// <summary>
    /// Concurrent, so parallel steps can write; keys use the default ordinal, case-sensitive string
    /// comparison.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _values = new();

    public ProjectContext(string projectPath, string temporaryFilesPath, IScanArguments scanArguments, IPrivateDependencyInfo privateDependencyInfo)
    {
        ProjectPath = projectPath;
        TemporaryFilesPath = temporaryFilesPath;
        ScanArguments = scanArguments;
        PrivateDependencyInfo = privateDependencyInfo;
    }

    public string ProjectPath { get; }
    public string TemporaryFilesPath { get; }
    public IScanArguments ScanArguments { get; }
    public IPrivateDependencyInfo PrivateDependencyInfo { get; }

    public void Deconstruct(out string projectPath, out IScanArguments scanArguments)
    {
        projectPath = ProjectPath;
        scanArguments = ScanArguments;
    }

    /// <summary>
    /// addValue runs when the key is absent. Otherwise updateValue runs on the stored value cast to
    /// T, and a value stored as another type makes the cast throw InvalidCastException. With
    /// AddOrUpdateContextValue("n", () =&gt; 1, v =&gt; v + 1), the first call stores 1 and the
    /// second stores 2. Under contention either delegate may run more than once.
    /// </summary>
    public void AddOrUpdateContextValue<T>(string key, Func<T> addValue, Func<T, T> updateValue) =>
        _values.AddOrUpdate(key, _ => addValue(), (_, value) => updateValue((T)value));

    public void Dispose()
    {
        // Values that are not IDisposable are left alone. The bag is not cleared, so a second
        // Dispose disposes the same values again.
        foreach (var value in _values.Values.OfType<IDisposable>())
        {
            value.Dispose();
        }
    }
}
