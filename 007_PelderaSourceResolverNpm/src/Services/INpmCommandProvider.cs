namespace Peldera.SourceResolver.Npm.Services;

/// <summary>
/// The npm commands for one npm major version. An empty install command means nothing has to be
/// installed before listing.
/// </summary>
public interface INpmCommandProvider
{
    string GetInstallCommand(NpmResolveOptions resolveOptions, bool lockFileExists);
    string GetListCommand(NpmResolveOptions resolveOptions);
}
