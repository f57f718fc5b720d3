/*
 * Builds the per-file Pip resolution configuration from a list of relative manifest paths and
 * stores the list of scanned files. After timing starts, an execution environment is picked.
 * Requirements files, plus any files they pull in through -r lines followed recursively, are
 * configured for the requirements resolver. Setuptools files are configured for the setuptools
 * resolver, some flagged to be skipped. Each entry's Python versions come from the scan arguments
 * by the file's directory: an exact path, then wildcard keys up the tree, else the default pair.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

namespace Peldera.SourceResolver.Pip;

/// <summary>
/// Options analyzer with the general logic.
/// </summary>
internal abstract class PipResolveOptionsAnalyzerBase : IResolveOptionsAnalyzer
{
    /// <summary>
    /// Marks the project root in this class's path walking: GetParentDirectoryNameInConfig returns
    /// it when a path has no parent, and FindWildCardConfig stops climbing when it reaches it.
    /// </summary>
    public const string RootConfigProjectPath = ".";

    public const string ProjectPathConfigWildCard = "*";

    /// <summary>
    /// Only a line whose first space-separated token equals this exactly is treated as a reference
    /// to another requirements file.
    /// </summary>
    private const string PipRecursiveFileOption = "-r";

    private readonly IFileSystem _fileSystem;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreScanFiles _storeScanFiles;
    private readonly CancellationTokenContext _cancellationToken;
    private readonly IExtendedLogger _logger;

    /// <summary>
    /// Built in the constructor from the same providers rather than injected; it is consulted only
    /// when the scan asks for partial results.
    /// </summary>
    private readonly PipExecutionEnvironmentAnalyzer _executionEnvironmentAnalyzer;
    public abstract bool IsQuickAnalyzer { get; }

    protected PipResolveOptionsAnalyzerBase(
        IFileSystem fileSystem,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreScanFiles storeScanFiles,
        IExtendedLogger logger,
        ICancellationTokenProvider cancellationTokenProvider,
        IFeatureFlagsProvider featureFlagsProvider)
    {
        _fileSystem = fileSystem;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeScanFiles = storeScanFiles;
        _logger = logger;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();

        _executionEnvironmentAnalyzer = new PipExecutionEnvironmentAnalyzer(_fileSystem, _logger, scanArgumentsProvider, featureFlagsProvider, cancellationTokenProvider);
    }

    /// <inheritdoc />
    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(
       IEnumerable<string> relativeFilePaths,
       string baseDirectory)
    {
        var tags = new Dictionary<string, string>
        {
            { "PackageManager", "Pip" }
        };

        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () =>
            {
                return GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory);
            },
            "ResolveOptionsAnalyzerPM",
            tags);
    }

    /// <summary>
    /// Generates resolve options for every existing Pip project.
    /// </summary>
    /// <param name="relativeFilePaths">Collection of project relative paths.</param>
    /// <param name="baseDirectory">Project root directory.</param>
    /// <returns>The full resolution configuration.</returns>
    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(
        IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        var config = new DependencyResolutionConfiguration();
        // With partial results requested, the first environment found for these files is used, or
        // the default value of ExecutionEnvironment if none is returned; otherwise
        // ExecutionEnvironment.Default. The same environment goes into every file's options.
        var executionEnvironment = _scanArguments.ShouldResolvePartialResults
          ? (await _executionEnvironmentAnalyzer.GetExecutionEnvironment(relativeFilePaths, baseDirectory)).FirstOrDefault()
          : ExecutionEnvironment.Default;

        //Generate configuration for Pip requirements.
        var requirementsFilesRelativePaths = await GenerateRequirementsResolveOptions(config, relativeFilePaths, _scanArguments, baseDirectory, executionEnvironment);

        //Generate configuration for Pip setuptools.
        var setupToolsRelativePaths = await GenerateSetupToolsResolveOptions(config, relativeFilePaths, _scanArguments, baseDirectory, executionEnvironment);

        var scanFiles = requirementsFilesRelativePaths.Concat(setupToolsRelativePaths);

        // Every matched and referenced path is stored, including pyproject.toml files that were
        // left out of the configuration as Poetry projects.
        await _storeScanFiles.Store(baseDirectory, _scanArguments, scanFiles);

        return config;
    }

    /// <summary>
    /// Generates and assigns the resolve options for Pip requirements files to the dependency configuration.
    /// This includes all files assigned for resolution and files that are used in these files.
    /// </summary>
    /// <param name="config">Current resolve configuration.</param>
    /// <param name="relativeFilePaths">Collection of project relative paths.</param>
    /// <param name="scanArguments">Scan arguments.</param>
    /// <param name="baseDirectory">Project root directory.</param>
    /// <returns>Collection of project configuration paths.</returns>
    protected async Task<IEnumerable<string>> GenerateRequirementsResolveOptions(
        DependencyResolutionConfiguration config,
        IEnumerable<string> relativeFilePaths,
        IScanArguments scanArguments,
        string baseDirectory,
        ExecutionEnvironment executionEnvironment)
    {
        // Starts from the built-in requirements pattern; patterns from the scan arguments are only
        // appended to it, never replacing it.
        var scanFilePattern = new ScanFilePattern();

        scanFilePattern.AppendPatterns(Constants.PipRequirementsScanPattern);

        var packageManagerKey = "Pip".ToLower();
        if (scanArguments.AdditionalManifestPatterns.TryGetValue(packageManagerKey, out var patterns))
        {
            scanFilePattern.AppendPatterns(new ScanFilePattern(string.Join(",", patterns)));
        }

        // Deferred query: the pattern filter reruns on every enumeration, i.e. in the loop below,
        // in each Contains check during deduplication and in the returned Concat.
        var matchingFiles = relativeFilePaths.Where(p => scanFilePattern.IsMatchingAnyPattern(p));
        var referencedFiles = new List<string>();
        foreach (var filePath in matchingFiles)
        {
            AddToDependencyResolutionConfiguration(
                filePath,
                false,
                scanArguments,
                config,
                nameof(PipRequirementsDependencyResolver),
                executionEnvironment);

            // Each call starts a fresh collection, so a file referenced from two matched files
            // comes back twice; the Distinct below removes that.
            referencedFiles.AddRange(await CheckForReferencedFiles(filePath, baseDirectory));
        }

        // Referenced files that also match the pattern are dropped, as the loop above configured
        // them; e.g. requirements.txt with "-r requirements-dev.txt" adds nothing when
        // requirements-dev.txt matches too. Each path is added once.
        referencedFiles = referencedFiles
            .Distinct()
            .Where(f => !matchingFiles.Contains(f))
            .ToList();

        foreach (var filePath in referencedFiles)
        {
            AddToDependencyResolutionConfiguration(
                filePath,
                false,
                scanArguments,
                config,
                nameof(PipRequirementsDependencyResolver),
                executionEnvironment);
        }

        return matchingFiles.Concat(referencedFiles);
    }

    /// <summary>
    /// Generates and assigns the resolve options for Pip setup tools (python build files) to the dependency configuration.
    /// </summary>
    /// <param name="config">Current resolve configuration.</param>
    /// <param name="relativeFilePaths">Collection of project relative paths.</param>
    /// <param name="scanArguments">Scan arguments.</param>
    /// <param name="baseDirectory">Project root directory.</param>
    /// <returns>Collection of project configuration paths.</returns>
    protected virtual async Task<IEnumerable<string>> GenerateSetupToolsResolveOptions(
        DependencyResolutionConfiguration config,
        IEnumerable<string> relativeFilePaths,
        IScanArguments scanArguments,
        string baseDirectory,
        ExecutionEnvironment executionEnvironment)
    {
        // Files are told apart by suffix, ignoring case: a Poetry pyproject.toml gets no entry, a
        // setup.py is flagged when its sibling pyproject.toml matched, and setup.cfg is always
        // flagged.
        var matchingFiles = relativeFilePaths.Where(p => Constants.PipSetupToolsScanPattern.IsMatchingAnyPattern(p));

        foreach (var relativeFilePath in matchingFiles)
        {
            var shouldBeIgnored = false;
            if (relativeFilePath.EndsWith("pyproject.toml", StringComparison.InvariantCultureIgnoreCase))
            {
                var absoluteFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
                var tomlFileLines = (await _fileSystem.ReadFileAsync(absoluteFilePath, _logger, _cancellationToken.ScanCombinedCancellationToken)).Split(new[] { "\r\n", "\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (!string.IsNullOrEmpty(tomlFileLines.FirstOrDefault(s => s.Trim().StartsWith("[tool.poetry]"))))
                {
                    // Skipping here leaves the file out of the configuration but not out of the
                    // returned list, so it is still stored as a scan file.
                    continue;
                }
            }
            else if (relativeFilePath.EndsWith("setup.py", StringComparison.InvariantCultureIgnoreCase))
            {
                // The sibling is found by text replacement, e.g. "lib/setup.py" checks for
                // "lib/pyproject.toml" among the matched paths, whether or not that pyproject.toml
                // was skipped as Poetry.
                shouldBeIgnored = matchingFiles.Contains(relativeFilePath.Replace("setup.py", "pyproject.toml"));
            }
            else if (relativeFilePath.EndsWith("setup.cfg", StringComparison.InvariantCultureIgnoreCase))
            {
                // A setup.cfg is still configured, but with the flag set, which
                // PipSetupToolsDependencyResolver reads as FileShouldNotBeResolved and reports as
                // skipped.
                shouldBeIgnored = true;
            }

            AddToDependencyResolutionConfiguration(
                relativeFilePath,
                shouldBeIgnored,
                scanArguments,
                config,
                nameof(PipSetupToolsDependencyResolver),
                executionEnvironment);
        }

        return matchingFiles;
    }

    /// <summary>
    /// Virtual so subclasses can change the options built for each file; the base version copies
    /// all four arguments into a new PipResolveOptions.
    /// </summary>
    protected virtual PipResolveOptions ConfigurationFactory(
        bool shouldBeIgnored,
        string dependencyResolver,
        IEnumerable<PythonVersion> configuredPythonVersions,
        ExecutionEnvironment executionEnvironment)
    {
        return new PipResolveOptions(dependencyResolver, shouldBeIgnored)
        {
            VersionsByPriority = configuredPythonVersions,
            ExecutionEnvironment = executionEnvironment
        };
    }

    private bool FindWildCardConfig(
        string configProjectPath,
        IReadOnlyDictionary<string, PythonVersion> projectRelativePathsToPythonVersionsMapping,
        out PythonVersion configuredValue)
    {
        // default is not configured. Will be used default versions
        configuredValue = (PythonVersion)(-1);

        while (configProjectPath != RootConfigProjectPath)
        {
            if (projectRelativePathsToPythonVersionsMapping.TryGetValue(configProjectPath + "/*", out var configuredPythonVersion))
            {
                configuredValue = configuredPythonVersion;
                return true;
            }

            configProjectPath = GetParentDirectoryNameInConfig(configProjectPath);
        }

        if (configProjectPath == RootConfigProjectPath && projectRelativePathsToPythonVersionsMapping.TryGetValue(ProjectPathConfigWildCard, out var defaultPythonVersion))
        {
            configuredValue = defaultPythonVersion;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the text before the last platform separator, or "." when there is none or it is
    /// empty; with '/' as separator, "src/api/requirements.txt" gives "src/api", and both
    /// "requirements.txt" and "/a" give ".".
    /// </summary>
    private string GetParentDirectoryNameInConfig(string path)
    {
        var endOfDirectory = path.LastIndexOf(_fileSystem.Path.DirectorySeparatorChar);
        var parent = endOfDirectory < 0 ? string.Empty : path.Substring(0, endOfDirectory);
        if (string.IsNullOrEmpty(parent))
        {
            parent = RootConfigProjectPath;
        }

        return parent;
    }

    /// <summary>
    /// Every configuration entry passes through here, so version lookup and option creation are the
    /// same for requirements, referenced and setuptools files.
    /// </summary>
    private void AddToDependencyResolutionConfiguration(
        string path,
        bool shouldBeIgnored,
        IScanArguments scanArguments,
        DependencyResolutionConfiguration config,
        string dependencyResolver,
        ExecutionEnvironment executionEnvironment)
    {
        var configuredPythonVersions = GetConfiguredPythonVersions(path, scanArguments);
        config.FileResolveConfigurations.Add(path, ConfigurationFactory(shouldBeIgnored, dependencyResolver, configuredPythonVersions, executionEnvironment));
    }

    /// <summary>
    /// Gets the package priority that was configured per the projects or default. If no configuration is given, the default package priority is ignored.
    /// </summary>
    /// <param name="path">The relative path of the project.</param>
    /// <param name="scanArguments">The Pip scan configuration arguments.</param>
    /// <returns>The package priority version, either configured or default.</returns>
    private IEnumerable<PythonVersion> GetConfiguredPythonVersions(string path, IScanArguments scanArguments)
    {
        var defaultPythonVersions = PipResolveOptions.DefaultVersionsByPriority;

        // Lookup uses the file's directory, exact key first, then the wildcard walk. With {"src":
        // Python2}, "src/requirements.txt" yields [Python2]; with only {"*": Python2},
        // "requirements.txt" has directory ".", misses the exact key and gets Python2 from "*".
        var projectPath = GetParentDirectoryNameInConfig(path);
        if (!scanArguments.ProjectRelativePathsToPythonVersionsMapping.TryGetValue(projectPath, out var pythonVersion) // If python version is configured for the exact path.
            && !FindWildCardConfig(projectPath, scanArguments.ProjectRelativePathsToPythonVersionsMapping, out pythonVersion))
        {
            return defaultPythonVersions;
        }

        // A configured version replaces the default list entirely, so the list holds that one
        // version only.
        IEnumerable<PythonVersion> configuredPythonVersions = new[] { pythonVersion };
        return configuredPythonVersions;
    }

    /// <summary>
    /// Yields referenced requirements files via '-r' parameter usage.
    /// </summary>
    /// <param name="relativeFilePath">The requirements file relative path.</param>
    /// <param name="baseDirectory">Project root directory.</param>
    /// <returns>The collection of all files that are reference via '-r'.</returns>
    private async Task<ICollection<string>> CheckForReferencedFiles(
        string relativeFilePath,
        string baseDirectory,
        ICollection<string> referencedFileCollection = null)
    {
        var referencedFiles = referencedFileCollection ?? new List<string>();

        var absoluteFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);

        var referenceFileContent = await _fileSystem.ReadFileAsync(absoluteFilePath, _logger, _cancellationToken.ScanCombinedCancellationToken);
        var referenceFileLines = referenceFileContent.Split(new[] { "\r\n", "\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

        foreach (var referenceFileLine in referenceFileLines)
        {
            var splittedReferenceFileLine = referenceFileLine.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (splittedReferenceFileLine.Length <= 1 || !PipRecursiveFileOption.Equals(splittedReferenceFileLine[0]))
            {
                continue;
            }

            // A reference is resolved against the referencing file's own directory, so "-r
            // ../base.txt" in "app/requirements.txt" points to "base.txt" at the project root.
            var parent = GetParentDirectoryNameInConfig(relativeFilePath);
            var referencedFilePath = GetFullPath(parent, splittedReferenceFileLine[1], baseDirectory);
            var referencedRelativeFilePath = GetRelativePath(baseDirectory, referencedFilePath);

            // Checked on the normalized absolute path; such references are logged and skipped, as
            // are missing files below.
            if (!IsWithinBaseDirectory(baseDirectory, referencedFilePath))
            {
                _logger.Warning($"Referenced file is outside of the project directory: {referencedRelativeFilePath}", additionalInfo: new[] { referencedRelativeFilePath });
                continue;
            }

            if (!_fileSystem.File.Exists(referencedFilePath))
            {
                _logger.Warning($"Referenced file does not exist: {referencedRelativeFilePath}", additionalInfo: new[] { referencedRelativeFilePath });
                continue;
            }

            // A file already listed is not read again, so files that reference each other end
            // the recursion.
            if (referencedFiles.Contains(referencedRelativeFilePath))
            {
                continue;
            }

            referencedFiles.Add(referencedRelativeFilePath);
            referencedFiles = await CheckForReferencedFiles(referencedRelativeFilePath, baseDirectory, referencedFiles);
        }

        return referencedFiles;
    }

    /// <summary>
    /// If the reference is a rooted path, Path.Combine discards the earlier parts and the result is
    /// that path itself, which IsWithinBaseDirectory then judges.
    /// </summary>
    private string GetFullPath(string parentDirectoryNameInConfig, string referencedFilePath, string baseDirectory) => _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(baseDirectory, parentDirectoryNameInConfig, referencedFilePath));

    /// <summary>
    /// Outside means the path relative to the base is "..", starts with ".." plus either separator,
    /// or is still rooted. With base "/repo", "/repo/sub/r.txt" gives "sub/r.txt" (inside),
    /// "/other/r.txt" gives "../other/r.txt"; a file named "..x" stays inside.
    /// </summary>
    private bool IsWithinBaseDirectory(string baseDirectory, string fullFilePath)
    {
        var basePath = _fileSystem.Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
        var relative = _fileSystem.Path.GetRelativePath(basePath, fullFilePath);
        return relative != ".."
            && !relative.StartsWith(".." + _fileSystem.Path.DirectorySeparatorChar, StringComparison.Ordinal)
            && !relative.StartsWith(".." + _fileSystem.Path.AltDirectorySeparatorChar, StringComparison.Ordinal)
            && !_fileSystem.Path.IsPathRooted(relative);
    }

    /// <summary>
    /// Removes every occurrence of baseDirectory and then leading slashes of either kind: "/repo"
    /// and "/repo/sub/r.txt" give "sub/r.txt". The result is what the repeat check and the
    /// configuration keys use.
    /// </summary>
    private string GetRelativePath(string baseDirectory, string filePath) => filePath.Replace(baseDirectory, string.Empty).TrimStart('\\').TrimStart('/');
}
