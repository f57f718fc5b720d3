/*
 * Builds the CocoaPods part of a scan's resolution configuration. Each Podfile or Podfile.lock
 * among the scanned paths gets a CocoaPodsResolveOptions entry, keyed by its relative path,
 * holding the absolute manifest path and the sibling Podfile.lock if one exists. The .podspec
 * files next to each manifest are gathered as configuration files. The manifests and those files
 * are then handed to the scan-file store, and the whole run is timed by the execution time
 * collector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using Constants = Peldera.SourceResolver.CocoaPods.Constants;

namespace Peldera.SourceResolver.CocoaPods;

public sealed class CocoaPodsResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreScanFiles _storeScanFiles;

    public CocoaPodsResolveOptionsAnalyzer(
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreScanFiles storeScanFiles)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _executionTimeCollector = executionTimeCollector;
        // The scan arguments are read once here and reused for every GenerateResolveOptions call
        // on this instance.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeScanFiles = storeScanFiles;
    }
    
    public bool IsQuickAnalyzer => false;

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(
        IEnumerable<string> relativeFilePaths, 
        string baseDirectory)
    {
        var traceTags = new Dictionary<string, string>()
        {
            {"PackageManager", "CocoaPods"},
        };
        
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(() =>
            GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory), "ResolveOptionsAnalyzerPM", traceTags);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(
        IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();
        // This is a lazy filter, so it is evaluated again when concatenated below and yields the
        // same relative paths.
        IEnumerable<string> manifestFiles = GetManifestFilesRelativePaths(relativeFilePaths);
        foreach (var relativePath in manifestFiles)
        {
            _logger.Debug($"Found {Constants.ManifestFileName}: {relativePath}");
            // A failure for one manifest is logged and the loop moves on, so the other manifests
            // still get options; an entry added before the failure stays in the configuration.
            try
            {
                var absolutePath = _fileSystem.Path.Combine(baseDirectory, relativePath);
                dependencyResolutionConfiguration.FileResolveConfigurations.Add(relativePath,
                    new CocoaPodsResolveOptions(absolutePath, GetLockFile(absolutePath))
                        {ExecutionEnvironment = ExecutionEnvironment.CocoaPods});
                var manifestFileDirectory = _fileSystem.Path.GetDirectoryName(absolutePath);
                if(manifestFileDirectory == null)
                    continue;

                // Two manifests in one folder, such as Podfile and Podfile.lock, find the same
                // .podspec files; each is added once.
                var configurationFiles = GetConfigurationFilesRelativePaths(baseDirectory, manifestFileDirectory);
                if (!configurationFiles.IsNullOrEmpty())
                {
                    dependencyResolutionConfiguration.ConfigurationFiles.AddRange(configurationFiles.Except(dependencyResolutionConfiguration.ConfigurationFiles).ToList());
                }
            }
            catch (Exception e)
            {
                _logger.Warning($"Fail to add {relativePath} to resolution", e);
            }
        }
        // The stored set is the manifest relative paths followed by the collected .podspec
        // relative paths.
        var allFiles = manifestFiles.Concat(dependencyResolutionConfiguration.ConfigurationFiles);

        await _storeScanFiles.Store(baseDirectory, _scanArguments, allFiles);

        return dependencyResolutionConfiguration;
    }

    private IEnumerable<string> GetManifestFilesRelativePaths(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase(
            Constants.ManifestFileName) || _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase(Constants.LockFileName));
    }

    /// <summary>
    /// Returns the absolute path of the Podfile.lock beside the manifest. For "/repo/ios/Podfile"
    /// the candidate is "/repo/ios/Podfile.lock". It returns an empty string when the manifest has
    /// no directory part or the file does not exist, and that empty value later makes the resolver
    /// run the pod tool to create a lock file.
    /// </summary>
    private string GetLockFile(string manifestFileFullPath)
    {
        string manifestFileDirectory = _fileSystem.Path.GetDirectoryName(manifestFileFullPath) ?? string.Empty;
        
        string lockPath = _fileSystem.Path.Combine(manifestFileDirectory, Constants.LockFileName);
        bool fileNotExists = !_fileSystem.File.Exists(lockPath);
        if (string.IsNullOrEmpty(manifestFileDirectory) || fileNotExists)
        {
            return string.Empty;
        }

        _logger.Debug($"Found {Constants.LockFileName}: {lockPath}");

        return lockPath;
    }
    
    /// <summary>
    /// Lists only files directly in the manifest directory, not in subfolders, whose names end in
    /// ".podspec" in any letter case, and makes each path relative to baseDirectory. With base
    /// "/repo", "/repo/ios/MyLib.podspec" becomes "ios/MyLib.podspec".
    /// </summary>
    private IEnumerable<string> GetConfigurationFilesRelativePaths(string baseDirectory, string manifestFileDir)
    {

        return _fileSystem.Directory.EnumerateFiles(manifestFileDir, "*.*", SearchOption.TopDirectoryOnly)
            .Where(file => _fileSystem.Path.GetFileName(file).EndsWith(Constants.ConfigurationFileExtension,
                StringComparison.OrdinalIgnoreCase)).Select(path => _fileSystem.Path.GetRelativePath(baseDirectory, path));
    }
}
