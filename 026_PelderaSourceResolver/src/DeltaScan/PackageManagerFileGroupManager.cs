/*
 * Groups scanned file metadata by package manager name, so each group can later be hashed on its
 * own. Each manifest configuration finds its metadata by exact relative path and joins the group
 * named after its dependency type. Gradle configurations also pull in their module build files.
 * Configuration files are then placed in the group of the package manager whose configured file
 * name matches theirs, or in the Local group if none matches. The file-name map is built once in
 * the constructor, and any file without metadata is logged and skipped.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Gradle;
using Peldera.SourceResolver.Interfaces.DeltaScan;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.DeltaScan;

public sealed class PackageManagerFileGroupManager : IPackageManagerFileGroupManager
{
    private IExtendedLogger _logger;
    private IFileSystem _fileSystem;
    private readonly Dictionary<string, string> _configurationFilePackageManagers;

    public PackageManagerFileGroupManager(
        IExtendedLogger logger,
        IEnumerable<IConfigurationManager> configurationManagers,
        IFileSystem fileSystem
    )
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _configurationFilePackageManagers = ConfigurationFilePackageManagers(configurationManagers);
    }

    public IDictionary<string, PackageManagerFileGroup> GenerateFileGroups(
        IReadOnlyCollection<FileMetadata> filesMetadata,
        IReadOnlyCollection<ManifestResolvingConfiguration> manifestsConfigurations,
        List<string> configurationFiles,
        IReadOnlyCollection<FileMetadata> configurationFilesMetadata)
    {
        var packageManagerFileGroups = new Dictionary<string, PackageManagerFileGroup>();
        foreach (var manifestConfiguration in manifestsConfigurations)
        {
            // A linear search per manifest, matched on the exact relative path string.
            var fileMetadata = filesMetadata.FirstOrDefault(metadata => metadata.RelativePath == manifestConfiguration.ManifestFileRelativePath);
            if (fileMetadata == null) 
            {
                _logger.Warning($"Could not find metadata for manifest file {manifestConfiguration.ManifestFileRelativePath}"); 
                continue;
            }
            
            var packageManager = manifestConfiguration.ResolveOptions.DependencyType
                .DependencyTypeToResolvingModuleType().ToString();
            // The returned group is reused below, so that Gradle module files land in the same
            // group as their root manifest.
            var packageManagerFileGroup = AddToFileGroup(packageManagerFileGroups, packageManager, fileMetadata);
            // This type check is what makes the cast in AddGradleModulesToFileGroups valid.
            if (manifestConfiguration.ResolveOptions is GradleResolveOptions)
                AddGradleModulesToFileGroups(filesMetadata, manifestConfiguration, packageManagerFileGroup);
        }

        ProcessConfigurationFiles(filesMetadata, configurationFiles, configurationFilesMetadata, packageManagerFileGroups);
        return packageManagerFileGroups;
    }

    private void AddGradleModulesToFileGroups(
        IReadOnlyCollection<FileMetadata> filesMetadata,
        ManifestResolvingConfiguration manifestsConfiguration,
        PackageManagerFileGroup packageManagerFileGroup)
    {
        foreach (var gradleModule in ((GradleResolveOptions)manifestsConfiguration.ResolveOptions).Modules)
        {
            var fileMetadata =
                filesMetadata.FirstOrDefault(metadata => metadata.RelativePath == gradleModule.ManifestFile);
            if (fileMetadata == null)
            {
                _logger.Warning($"Could not find metadata for Gradle module build file {gradleModule.ManifestFile}");
                continue;
            }

            packageManagerFileGroup.Files.Add(fileMetadata);
        }
    }

    private void ProcessConfigurationFiles(
        IReadOnlyCollection<FileMetadata> filesMetadata,
        List<string> configurationFiles,
        IReadOnlyCollection<FileMetadata> configurationFilesMetadata,
        Dictionary<string, PackageManagerFileGroup> packageManagerFileGroups)
    {
        foreach (var configurationFile in configurationFiles)
        {
            // Metadata from configurationFilesMetadata wins, and filesMetadata is the fallback.
            var fileMetadata = configurationFilesMetadata.FirstOrDefault(metadata => metadata.RelativePath == configurationFile) ??
                               filesMetadata.FirstOrDefault(metadata => metadata.RelativePath == configurationFile);
            if (fileMetadata == null)
            {
                _logger.Warning($"Could not find metadata for configuration file {configurationFile}");
                continue;
            }
            var configurationFileName = _fileSystem.Path.GetFileName(configurationFile);
            // Only the file name is compared, without case, against the configured names. If
            // several package managers share a file name, whichever pair enumerates first wins. A
            // default KeyValuePair has a null Key, which the next line handles.
            var packageManager = _configurationFilePackageManagers
                .FirstOrDefault(keyPair => keyPair.Value.Equals(configurationFileName, StringComparison.InvariantCultureIgnoreCase)).Key;
            packageManager ??= ResolvingModuleType.Local.ToString(); // We always save local configuration files
            AddToFileGroup(packageManagerFileGroups, packageManager, fileMetadata);
        }
    }

    private static PackageManagerFileGroup AddToFileGroup(
        Dictionary<string, PackageManagerFileGroup> packageManagerFileGroups, string packageManager,
        FileMetadata fileMetadata)
    {
        // The first file for a package manager creates its group. Later files are added to that
        // existing group.
        if (!packageManagerFileGroups.TryGetValue(packageManager, out var group))
        {
            group = new PackageManagerFileGroup(new HashSet<FileMetadata> { fileMetadata }, true);
            packageManagerFileGroups.Add(packageManager, group);
        }
        else
            group.Files.Add(fileMetadata);
        return group;
    }

    private static Dictionary<string, string> ConfigurationFilePackageManagers(
        IEnumerable<IConfigurationManager> configurationManagers)
    {
        var configurationFilePackageManagers = new Dictionary<string, string>();
        var executionEnvironments = configurationManagers
            .SelectMany(configurationManager => configurationManager.GetPackageManagerExecutionEnvironments());
        foreach (var executionEnvironment in executionEnvironments)
        {
            var key = executionEnvironment.Key;
            // Turns the key into the capitalized form used as the map key, e.g. "NUGET" becomes
            // "Nuget". An empty key would throw here.
            var packageManagerAsString = $"{char.ToUpper(key[0])}{key.Substring(1).ToLower()}";
            // Finds the first manager whose environments contain this one; this depends on how
            // ExecutionEnvironment defines equality.
            var configurationFile = configurationManagers
                .First(managers => managers.GetPackageManagerExecutionEnvironments().Contains(executionEnvironment))
                .GetPackageManagerConfigurationFile();
            // TryAdd keeps the first file name when two environments give the same name.
            configurationFilePackageManagers.TryAdd(packageManagerAsString, configurationFile);
        }

        return configurationFilePackageManagers;
    }
}
