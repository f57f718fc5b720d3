namespace Peldera.SourceResolver.Npm.Services;

/// <summary>
/// npm 6 lists only installed modules, so node_modules is always installed first; Lerna monorepos
/// are bootstrapped by Lerna instead.
/// </summary>
public sealed class Npm6CommandProvider : INpmCommandProvider
{
    public string GetInstallCommand(NpmResolveOptions resolveOptions, bool lockFileExists) => resolveOptions.UseLerna
        ? "lerna bootstrap --ignore-scripts" + (resolveOptions.LernaHoist ? " --hoist" : string.Empty)
        : "npm install --ignore-scripts";

    public string GetListCommand(NpmResolveOptions resolveOptions) => "npm ls --json";
}
