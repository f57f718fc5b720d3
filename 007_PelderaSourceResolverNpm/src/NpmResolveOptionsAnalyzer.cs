/*
 * Builds the npm part of a DependencyResolutionConfiguration. Each package.json is visited
 * shortest path first and gets NpmResolveOptions; its lerna.json and .npmrc are listed as
 * configuration files. When it is a hoisting Lerna root or a workspace root with yarn.lock, the
 * manifests nested under it are marked to ignore. Manifests in Unity packages folders are ignored,
 * and those beside a pnpm lock may be skipped; a manifest that throws is logged and dropped
 * without stopping the rest. Lock files then get plain options, and all manifests, lock files and
 * configuration files are handed to the scan file store.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Npm.Services;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Legacy;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Models.PackageJson;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using Newtonsoft.Json;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.FileSystem;

namespace Peldera.SourceResolver.Npm;

public sealed class NpmResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly INpmCommandExecutor _npmCommandExecutor;
    private readonly IConfigurationFileProvider _configurationFileProvider;
    private readonly IJsonFileParser _jsonFileParser;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IStoreScanFiles _storeScanFiles;
    private readonly IFeatureFlagsProvider _featureFlagsProvider;
    private readonly IScanArguments _scanArguments;
    /// <summary>
    /// Matched as a plain substring of the error text through Contains.
    /// </summary>
    private const string WorkspacesNotSupportedErrorRegex = "This command does not support workspaces";
    public bool IsQuickAnalyzer => false;

     public NpmResolveOptionsAnalyzer(
        INpmCommandExecutor npmCommandExecutor,
        IConfigurationFileProvider configurationFileProvider,
        IJsonFileParser jsonFileParser,
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreScanFiles storeScanFiles,
        IFeatureFlagsProvider featureFlagsProvider)
    {
        _npmCommandExecutor = npmCommandExecutor;
        // Scan arguments are read once here and reused for every call.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _configurationFileProvider = configurationFileProvider;
        _jsonFileParser = jsonFileParser;
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _storeScanFiles = storeScanFiles;
        _featureFlagsProvider = featureFlagsProvider;
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var customDimensions = new Dictionary<string, string>
        {
            {"PackageManager", "Npm"}
        };
        // The whole analysis is timed under the name ResolveOptionsAnalyzerPM with PackageManager
        // set to Npm.
        var resolveOptions = await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(() => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory), "ResolveOptionsAnalyzerPM", customDimensions);
        return resolveOptions;
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();

        // Resolved once and passed to every manifest's options, unlike the per-folder .npmrc found
        // below.
        var userConfigurationFileFullPath = _configurationFileProvider.GetConfigurationFilePath(baseDirectory, ".npmrc", ResolvingModuleType.User);

        var currentPackageJson = string.Empty;
        // Shortest first means a root manifest is visited before any manifest nested under it,
        // which lets the Unity and root checks below remove children before they are reached.
        var manifestFiles = relativeFilePaths
            .Where(path => _fileSystem.Path.GetFileName(path).ToLower().EqualsIgnoreCase("package.json"))
            .OrderBy(s => s.Length)
            .ToList();
        // A working copy the loop consumes; manifestFiles stays whole for the file store at the
        // end.
        var packageJsons = manifestFiles.ToList();

        // With no manifest, npm is never run and nothing is stored.
        if (packageJsons.Count == 0) return dependencyResolutionConfiguration;
        // Asked once; only its major version is used, for the Lerna check.
        var npmVersion = await _npmCommandExecutor.NpmVersion("npm");

        // Each pass removes at least the current manifest, through one of the branches or a catch,
        // so the loop ends; continue jumps to the count check.
        do
        {
            var potentialLernaConfigPath = string.Empty;

            try
            {
                currentPackageJson = packageJsons.First();
                var workingDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(currentPackageJson) ?? string.Empty);

                // Example: for Packages/foo/package.json beside Packages/manifest.json the
                // grandparent is Packages, so every remaining manifest under it is both recorded
                // as ignored and removed, the current one among them.
                if (ExistsUnityManifestOnParentFolder(workingDirectory))
                {
                    var samePackageLockFolder = packageJsons.Where(s => GetGrandParent(s).StartsWith(GetGrandParent(currentPackageJson))).ToList();
                    dependencyResolutionConfiguration.IgnoreFiles.AddRange(samePackageLockFolder);
                    foreach (var json in samePackageLockFolder)
                        packageJsons.Remove(json);
                    continue;
                }

                if (ExistsPnpmLockInDirectory(workingDirectory))
                {
                    // Only skip repositories that include pnpm.lock if we know that they will be scanned by the pnpm resolver
                    if (_featureFlagsProvider.GetFeatureFlags().ScaPnpmScanEnabled || !_scanArguments.ShouldResolvePartialResults)
                    {
                        packageJsons.Remove(currentPackageJson);
                        continue;
                    }
                }

                var currentPackageJsonFolder = _fileSystem.Path.GetDirectoryName(currentPackageJson) ?? string.Empty;
                potentialLernaConfigPath = _fileSystem.Path.Combine(currentPackageJsonFolder, "lerna.json");

                // False only when yarn.lock sits beside the manifest with no npm lock file. The
                // manifest still gets options, but with an empty lock folder and both flags false,
                // and no per-manifest npm command is run for it.
                var shouldResolveFile = ShouldResolveFile(baseDirectory, currentPackageJson);

                bool packageLockOnlyNotAllowed = false;
                var installDependenciesAllowed = false;
                var packageLockFolder = string.Empty;

                if (shouldResolveFile)
                {
                    packageLockOnlyNotAllowed = await IsPackageLockOnlyNotAllowed(workingDirectory);

                    packageLockFolder = await _npmCommandExecutor.GetPackageLockFolder("npm", workingDirectory);
                    // Exact string comparison: if npm reports any folder other than the manifest's
                    // own, such as a parent, installing is not allowed.
                    installDependenciesAllowed = packageLockFolder == workingDirectory;
                }

                // lerna.json must be among the scanned paths in the manifest's own folder,
                // compared ignoring case.
                var lernaConfigExists = relativeFilePaths.Any(s => s.EqualsIgnoreCase(potentialLernaConfigPath))
                                       && npmVersion.Major <= 6; // Lerna version is too old to work with Npm version 7

                var shouldUseHoist = lernaConfigExists && _scanArguments.ShouldUseHoistFlagWhenUseLerna;

                if (lernaConfigExists)
                {
                    dependencyResolutionConfiguration.ConfigurationFiles.Add(potentialLernaConfigPath);
                }

                // Invalid JSON throws InvalidFileException, caught below. By then a lerna.json may
                // already be listed, but no options are added for this manifest.
                var hasWorkspaces = ExistsWorkspaces(_fileSystem.Path.Combine(baseDirectory, currentPackageJson));

                dependencyResolutionConfiguration.FileResolveConfigurations.Add(currentPackageJson, new NpmResolveOptions(
                    lernaConfigExists, shouldUseHoist, hasWorkspaces, packageLockFolder,
                    packageLockOnlyNotAllowed, installDependenciesAllowed, userConfigurationFileFullPath));

                // The .npmrc beside the manifest, relative to the base directory; empty when
                // absent.
                var configurationFileRelativePath = GetConfigurationFileRelativePath(baseDirectory, currentPackageJson);
                if (!string.IsNullOrEmpty(configurationFileRelativePath))
                {
                    dependencyResolutionConfiguration.ConfigurationFiles.AddRange(
                        new[] { configurationFileRelativePath });
                }

                packageJsons.Remove(currentPackageJson);

                // Under a Lerna root with hoisting, or a workspace root that has yarn.lock, the
                // child manifests are resolved through the root. They are marked to ignore and
                // dropped from the list. A child's folder is the root's folder or lies under it, so
                // a sibling whose name only begins with the root folder's name is kept.
                if ((lernaConfigExists && _scanArguments.ShouldUseHoistFlagWhenUseLerna) ||
                    (hasWorkspaces && ExistsYarnLockInDirectory(workingDirectory)))
                {
                    // When the root manifest sits at the base directory its folder is empty and
                    // every remaining manifest is ignored. Example: with root folder app,
                    // app/pkg/package.json becomes app/pkg/ and starts with app/, while app2/ does
                    // not.
                    var ignoreRelatedPackageJsons = packageJsons.Where(s => !s.EqualsIgnoreCase(currentPackageJson))
                        .Where(s => currentPackageJsonFolder.Length == 0 || $"{_fileSystem.Path.GetDirectoryName(s)}{_fileSystem.Path.DirectorySeparatorChar}".StartsWith(
                            $"{currentPackageJsonFolder}{_fileSystem.Path.DirectorySeparatorChar}")).ToList();
                    dependencyResolutionConfiguration.IgnoreFiles.AddRange(ignoreRelatedPackageJsons);
                    foreach (var json in ignoreRelatedPackageJsons)
                        packageJsons.Remove(json);
                }
            }
            catch (InvalidFileException e)
            {
                // Both catches drop the current manifest and log; they differ only in the message.
                packageJsons.Remove(currentPackageJson);
                _logger.PackageManagerFailed(nameof(Npm), nameof(NpmResolveOptionsAnalyzer), nameof(GenerateResolveOptionsAnalyzer), "Invalid file " + currentPackageJson, e);
                continue;
            }
            catch (Exception e)
            {
                packageJsons.Remove(currentPackageJson);
                _logger.PackageManagerFailed(nameof(Npm), nameof(NpmResolveOptionsAnalyzer), nameof(GenerateResolveOptionsAnalyzer), "Fail to add " + currentPackageJson + " to resolution", e);
                continue;
            }
        }
        while (packageJsons.Count != 0);

        // Taken from all input paths, without the Unity, pnpm or ignore filtering applied to
        // manifests above.
        var packageLockfiles = relativeFilePaths
            .Where(path => _fileSystem.Path.GetFileName(path).ToLower().EqualsIgnoreCase("package-lock.json")
                || _fileSystem.Path.GetFileName(path).ToLower().EqualsIgnoreCase("npm-shrinkwrap.json"))
            .ToList();

        foreach (var packageLockFile in packageLockfiles)
        {
            dependencyResolutionConfiguration.FileResolveConfigurations.Add(packageLockFile, new ResolveOptions(DependencyType.Manifest, "NpmDependencyResolver", false));
        }

        // Configuration files here include every lerna.json and .npmrc listed above.
        var filesToScan = manifestFiles.Concat(packageLockfiles).Concat(dependencyResolutionConfiguration.ConfigurationFiles);
        await _storeScanFiles.Store(baseDirectory, _scanArguments, filesToScan);

        return dependencyResolutionConfiguration;
    }

    /// <summary>
    /// Two directory levels up; a missing level yields an empty string.
    /// </summary>
    private string GetGrandParent(string path)
    {
        return _fileSystem.Path.GetDirectoryName( _fileSystem.Path.GetDirectoryName(path) ?? string.Empty) ?? string.Empty;
    }

    /// <summary>
    /// True only when partial results are not requested and npm reports the package-lock setting as
    /// false. A PrerequisiteException counts as the setting being on, so the result is false. Other
    /// exceptions reach the loop's catch and drop the manifest.
    /// </summary>
    private async Task<bool> IsPackageLockOnlyNotAllowed(string workingDirectory)
    {
        var isScaResolver = !_scanArguments.ShouldResolvePartialResults;
        var isPackageLockDisabled = false;

        try
        {
            var packageLockConfig = await _npmCommandExecutor.GetPackageLockConfigValue("npm", workingDirectory);
            isPackageLockDisabled = !packageLockConfig;
        }
        catch (PrerequisiteException e)
        {
            _logger.Warning(e.Message);
            // Adds a debug line when the error text says the command does not support workspaces.
            if (e.Error.Contains(WorkspacesNotSupportedErrorRegex))
            {
                _logger.Debug(e.Message + " - This command does not support workspaces");
            }
        }

        return isScaResolver && isPackageLockDisabled;
    }

    /// <summary>
    /// Any non-null workspaces value counts; a null parse result gives false.
    /// </summary>
    private bool ExistsWorkspaces(string packageJsonPath)
    {
        try
        {
            var packageJson = _jsonFileParser.Parse<PackageJsonDto>(packageJsonPath);
            return packageJson?.Workspaces != null;
        }
        catch (JsonException e)
        {
            throw new InvalidFileException($"File {packageJsonPath} is not a valid Json", ResolvingModuleType.User, string.Empty, $"File {packageJsonPath} could not be deserialized as a dynamic json", e.ToString());
        }
    }

    /// <summary>
    /// Same rule as in NpmExecutionEnvironmentAnalyzer: the folder above must be named packages,
    /// ignoring case, and hold manifest.json.
    /// </summary>
    private bool ExistsUnityManifestOnParentFolder(string pathDirectory)
    {
        const string unityManifestFileName = "manifest.json";

        var pathParentFolder = _fileSystem.Path.GetDirectoryName(pathDirectory) ?? string.Empty;

        return _fileSystem.Path.GetFileName(pathParentFolder).EqualsIgnoreCase("packages")
               && _fileSystem.File.Exists(_fileSystem.Path.Combine(pathParentFolder, unityManifestFileName));
    }

    /// <summary>
    /// False only when yarn.lock sits beside the manifest and neither npm lock file does.
    /// </summary>
    private bool ShouldResolveFile(string baseDirectory, string relativeFilePath)
    {
        var fullFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        return _fileSystem.DoesFileExistInSameFolder(fullFilePath, "package-lock.json")
            || _fileSystem.DoesFileExistInSameFolder(fullFilePath, "npm-shrinkwrap.json")
            || !_fileSystem.DoesFileExistInSameFolder(fullFilePath, "yarn.lock");
    }

    /// <summary>
    /// Looks only in the folder itself, not in its parents.
    /// </summary>
    private bool ExistsYarnLockInDirectory(string pathDirectory)
    {
        return _fileSystem.File.Exists(_fileSystem.Path.Combine(pathDirectory, "yarn.lock"));
    }

    /// <summary>
    /// Checks only files directly in the folder against the pnpm lock pattern. An empty path
    /// returns false at once, and any file system error is logged and treated as no lock.
    /// </summary>
    private bool ExistsPnpmLockInDirectory(string pathDirectory)
    {
        if (string.IsNullOrEmpty(pathDirectory)) return false;

        try
        {
            return _fileSystem.Directory.Exists(pathDirectory) &&
                   _fileSystem.Directory.GetFiles(pathDirectory).Any(f => Constants.PnpmLockfileScanPattern.IsMatchingAnyPattern(f));
        }
        catch (Exception ex)
        {
            _logger.Warning($"Could not check for pnpm-lock.yaml in path {pathDirectory}. Exception: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Returns the .npmrc beside the manifest as a path relative to the base directory, or an empty
    /// string when the manifest has no folder or no .npmrc exists there.
    /// </summary>
    private string GetConfigurationFileRelativePath(string baseDirectory, string manifestFileRelativePath)
    {
        var manifestFilePath = _fileSystem.Path.Combine(baseDirectory, manifestFileRelativePath);
        var manifestDirectoryPath = _fileSystem.Path.GetDirectoryName(manifestFilePath);
        if (manifestDirectoryPath == null) return string.Empty;
        var npmrcFilesPath = _fileSystem.Path.Combine(manifestDirectoryPath, ".npmrc");
        if (!_fileSystem.File.Exists(npmrcFilesPath)) return string.Empty;

        return _fileSystem.Path.GetRelativePath(baseDirectory, npmrcFilesPath);
    }
}
