/*
 * Per-manifest settings that NpmResolveOptionsAnalyzer fills in for the npm resolver, always as a
 * manifest dependency addressed to NpmDependencyResolver.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Npm.Services;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Npm;

public sealed class NpmResolveOptions : ResolveOptions
{
    public bool UseLerna { get; }
    public bool LernaHoist { get; }

    public string ConfigFileFullPath { get; }

    public string PackageLockDirectory { get; }
    public bool PackageLockOnlyNotAllowed { get; }
    public bool InstallDependenciesAllowed { get; }
    public bool HasWorkspaces { get; }

    /// <summary>
    /// configFileFullPath defaults to null. The analyzer passes the user-level .npmrc path there.
    /// For a manifest it will not resolve with npm, it passes an empty lock directory with both
    /// permission flags false.
    /// </summary>
    public NpmResolveOptions(bool useLerna, bool lernaHoist, bool hasWorkspaces, string packageLockDirectory, bool packageLockOnlyNotAllowed, bool installDependenciesAllowed, string configFileFullPath = null) : base(DependencyType.Manifest, "NpmDependencyResolver", false)
    {
        UseLerna = useLerna;
        LernaHoist = lernaHoist;
        HasWorkspaces = hasWorkspaces;

        ConfigFileFullPath = configFileFullPath;
        PackageLockDirectory = packageLockDirectory;
        PackageLockOnlyNotAllowed = packageLockOnlyNotAllowed;
        InstallDependenciesAllowed = installDependenciesAllowed;
    }
}
