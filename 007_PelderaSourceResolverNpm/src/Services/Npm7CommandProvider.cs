namespace Peldera.SourceResolver.Npm.Services;

/// <summary>
/// npm 7 and later list the tree from the lock file alone, which is generated when missing. When
/// package-lock is turned off, node_modules is installed and listed instead.
/// </summary>
public sealed class Npm7CommandProvider : INpmCommandProvider
{
    public string GetInstallCommand(NpmResolveOptions resolveOptions, bool lockFileExists)
    {
        if (resolveOptions.PackageLockOnlyNotAllowed) return "npm install --ignore-scripts";
        return lockFileExists ? string.Empty : "npm install --package-lock-only --ignore-scripts";
    }

    public string GetListCommand(NpmResolveOptions resolveOptions) =>
        "npm ls --all --json" + (resolveOptions.PackageLockOnlyNotAllowed ? string.Empty : " --package-lock-only");
}
