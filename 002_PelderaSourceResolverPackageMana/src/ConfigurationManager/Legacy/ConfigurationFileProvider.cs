using System.IO.Abstractions;

namespace Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Legacy;

/// <summary>
/// Looks for the configuration file in the scanned folder, then in the user's home folder.
/// </summary>
public sealed class ConfigurationFileProvider : IConfigurationFileProvider
{
    private readonly IFileSystem _fileSystem;

    public ConfigurationFileProvider(IFileSystem fileSystem) => _fileSystem = fileSystem;

    public string? GetConfigurationFilePath(string baseDirectory, string fileName, ResolvingModuleType resolvingModuleType) =>
        new[] { baseDirectory, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) }
            .Select(folder => _fileSystem.Path.Combine(folder, fileName))
            .FirstOrDefault(_fileSystem.File.Exists);
}
