/*
 * An immutable value: instances come only from Empty and WithPackageManagerInfo, and each holds an
 * immutable dictionary.
 */
using System.Collections.Immutable;

namespace Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

/// <summary>
/// The versions of the package managers found in an execution environment.
/// </summary>
public sealed class ExecutionEnvironmentInfo
{
    public static readonly ExecutionEnvironmentInfo Empty = new(ImmutableDictionary<string, string>.Empty);

    private ExecutionEnvironmentInfo(ImmutableDictionary<string, string> packageManagersVersions)
    {
        PackageManagersVersions = packageManagersVersions;
    }

    public ImmutableDictionary<string, string> PackageManagersVersions { get; }

    /// <summary>
    /// SetItem replaces an existing entry, so adding npm twice keeps the later version; the
    /// receiver stays unchanged.
    /// </summary>
    public ExecutionEnvironmentInfo WithPackageManagerInfo(string packageManager, string version) =>
        new(PackageManagersVersions.SetItem(packageManager, version));
}
