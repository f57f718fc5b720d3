namespace Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Legacy;

/// <summary>
/// The full path of a package manager's configuration file of the given kind, or null if none.
/// </summary>
public interface IConfigurationFileProvider
{
    string? GetConfigurationFilePath(string baseDirectory, string fileName, ResolvingModuleType resolvingModuleType);
}
