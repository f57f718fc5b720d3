/*
 * Installs a pip requirements file one requirement at a time, so that some dependencies can still
 * be resolved when others fail. TryInstall reads the manifest and strips comments and environment
 * markers. Option lines such as index URLs, constraints and trusted hosts go to the flag
 * collector. Every remaining requirement is mapped to the flags collected so far, and the whole
 * map goes to the executor's script command in a single call. If that call throws a
 * PackageManagerException, stdout is used to count installed packages and each stderr line is
 * parsed into a potentially private package; the strategy reports success if anything was
 * installed or parsed.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.Pip.Models;
using Peldera.SourceResolver.Pip.Parsers;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using IFileSystem = System.IO.Abstractions.IFileSystem;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using MoreLinq;

namespace Peldera.SourceResolver.Pip.DependencyResolution;

internal sealed class InstallDependenciesOneByOneStrategy : IInstallPipDependenciesStrategy
{
    private readonly IRequirementFileFlagCollector _requirementFileFlagCollector;
    private readonly CancellationTokenContext _cancellationToken;
    private readonly IScanArguments _scanArguments;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public InstallDependenciesOneByOneStrategy(IRequirementFileFlagCollector requirementFileFlagCollector,
        ICancellationTokenProvider cancellationTokenProvider, IScanArgumentsProvider scanArgumentsProvider,
        IFileSystem fileSystem, IExtendedLogger logger,
        IEmbeddedResourceProvider embeddedResourceProvider)
    {
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        _requirementFileFlagCollector = requirementFileFlagCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _fileSystem = fileSystem;
        _logger = logger;
    }

    /// <summary>
    /// Comes after the full-file strategy, whose priority is 0, because RequirementsResolution
    /// tries strategies in ascending priority.
    /// </summary>
    public int Priority => 1;

    public bool CanInstall()
    {
        // Enabled only when the scan asks for partial results; otherwise a failed full install is
        // not retried here.
        return _scanArguments.ShouldResolvePartialResults;
    }

    public async Task<InstallationResultDto> TryInstall(string venvPath, string baseDirectory, string manifestFilePath,
        string additionalParameters, IPipCommandExecutor commandExecutor, IDictionary<string, string> proxyEnvVars)
    {
        var linesWithRequirementsToInstall =
            await _fileSystem.File.ReadAllLinesAsync(manifestFilePath, _cancellationToken.ScanCombinedCancellationToken);
        var potentialPrivate = new List<Package>();

        // GetDirectoryName gives null for a root or empty path, and the empty string is used as
        // the working directory in that case.
        var currentWorkingDir = _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty;
        var requirementsFlagsDictionary = new Dictionary<string, string>();
        foreach (var line in linesWithRequirementsToInstall)
        {
            // Whole-line comments are dropped before any regex work; RemoveComments handles inline
            // comments.
            if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith('#'))
            {
                continue;
            }

            var linePrepared = RemoveComments(line);
            linePrepared = RemoveMarkers(linePrepared);

            // Option lines feed the flag collector and are not requirements themselves, so they
            // are handled in file order before later requirements read the flags.
            if (IsAdditionalOption(currentWorkingDir, linePrepared))
            {
                continue;
            }
            
            var requirementId = GetRequirementId(currentWorkingDir, linePrepared);
            // Flags are read when each requirement is reached, so an option line below a
            // requirement is not part of that requirement's flags. TryAdd keeps the first entry
            // when the same requirement id appears twice.
            var flags = _requirementFileFlagCollector.GetOptions();
                requirementsFlagsDictionary.TryAdd(requirementId, flags);
        }

        try
        {
            await commandExecutor.ExecuteScriptCommand(proxyEnvVars, requirementsFlagsDictionary, additionalParameters,
                currentWorkingDir, venvPath, _cancellationToken.ScanCombinedCancellationToken);
        }
        catch (PackageManagerException exception)
        {
            var numberOfInstalled = GetInstalledDependencies(exception.Output);
            var failedDependencies = GetFailedDependencies(exception.Error);
            // Each failed line is logged and offered to AddPotentialPrivate, which keeps only
            // lines the dependency regex accepts.
            failedDependencies.ForEach(failedDependency =>
            {
                _logger.Debug(
                    $"Cannot install the package specified by '{failedDependency}' at {manifestFilePath} due to an error.");
                AddPotentialPrivate(potentialPrivate, failedDependency);
            });

            // With nothing installed and nothing parsed, IsSuccess is false, so the caller can
            // move on to another strategy or rethrow the stored exception.
            if (numberOfInstalled == 0 && potentialPrivate.Count == 0)
            {
                _logger.Debug("Could not resolve any dependency for file: " + manifestFilePath);
                return new InstallationResultDto(true, new List<Package>()) {IsSuccess = false, Exception = exception};
            }

            // Partial outcome: success is reported together with the exception and the packages
            // that could not be installed.
            return new InstallationResultDto(true, potentialPrivate) {IsSuccess = true, Exception = exception};
        }

        return new InstallationResultDto(true, new List<Package>()) {IsSuccess = true, Exception = null};
    }

    private static int GetInstalledDependencies(string pipInstallOutput)
    {
        // Counts non-blank output lines that begin with "Successfully installed" and halves the
        // count with integer division; for example, 5 such lines give 2.
        return pipInstallOutput.Split(Environment.NewLine, StringSplitOptions.None)
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Count(s => s.StartsWith("Successfully installed")) / 2;
    }

    private static IEnumerable<string> GetFailedDependencies(string pipInstallOutputError)
    {
        // Each non-blank stderr line except the exit-code trailer is taken as one failed
        // requirement.
        return pipInstallOutputError.Split(Environment.NewLine, StringSplitOptions.None)
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Where(s => !s.StartsWith("command terminated with exit code"));
    }

    private static string RemoveComments(string inputValue)
    {
        // Only a # preceded by whitespace starts a comment. So "flask==2.0  # web" becomes
        // "flask==2.0", while a #egg= fragment glued to a URL is kept.
        var removeComments = Regex.Replace(inputValue, @"\s#.*", string.Empty);
        var trimmed = removeComments.Trim();

        return trimmed;
    }

    private string RemoveMarkers(string inputValue)
    {
        // Cuts everything from the first semicolon, so "pkg==1.0; python_version<'3.8'" becomes
        // "pkg==1.0".
        var removeMarkersComments = Regex.Replace(inputValue, @";.*", string.Empty);
        var trimmed = removeMarkersComments.Trim();

        return trimmed;
    }

    /// <summary>
    /// Returns true for lines that are not requirements. Nested -r files are skipped outright.
    /// Index, constraint and trusted-host lines are recorded in the collector, and constraint lines
    /// also receive the manifest directory.
    /// </summary>
    private bool IsAdditionalOption(string directoryName, string line)
    {
        if (line.StartsWith("-r"))
        {
            return true;
        }

        if (line.StartsWith("-i") || line.StartsWith("--index-url") || line.StartsWith("--extra-index-url"))
        {
            _requirementFileFlagCollector.UpdateIndexOptions(line);
            return true;
        }

        if (line.StartsWith("-c") || line.StartsWith("--constraint"))
        {
            _requirementFileFlagCollector.UpdateInstallOptions(directoryName, line);
            return true;
        }

        if (line.StartsWith("--trusted-host"))
        {
            _requirementFileFlagCollector.UpdateGeneralOptions(line);
            return true;
        }

        return false;
    }

    private string GetRequirementId(string directoryName, string line)
    {
        // Wraps the requirement in escaped quotes (a backslash then a double quote on each side),
        // so requests==2.0 becomes \"requests==2.0\". Editable -e lines are wrapped as they are,
        // without the archive handling.
        var requirementId = line.StartsWith("-e")
            ? @"\""" + line + @"\"""
            : @"\""" + IsLocal(line, directoryName) + @"\""";

        return requirementId;
    }

    private string IsLocal(string line, string directoryName)
    {
        // Requirements that don't end in .whl, .tar.gz or .zip are returned unchanged.
        if (!EndsWithZip(line))
        {
            return line;
        }

        // Archive paths are combined with the manifest directory and made relative to it again; a
        // plain file name such as pkg.whl comes back as pkg.whl.
        return _fileSystem.Path.GetRelativePath(directoryName, _fileSystem.Path.Combine(directoryName, line));
    }

    private static bool EndsWithZip(string file)
    {
        return file.EndsWith(".whl") ||
               file.EndsWith(".tar.gz") ||
               file.EndsWith(".zip");
    }

    /// <summary>
    /// Turn a requirement spec (name==version, name@version, or just name) into a Package.
    /// </summary>
    private readonly Regex _dependencyExtractor = new Regex(@"(?<=^\s*)(?<package>[^\s""=@]+)\s*(?<separator>={2}|@)\s*(?<version>.*)|^(?<package>[^\s""=@]+)$", RegexOptions.Compiled);

    private static readonly Regex EggMatch = new Regex(@"git[^@]+@(?<version>[^#&]+)[#&]+egg=(?<name>[A-Za-z0-9._\-]+)", RegexOptions.Compiled);

    private Package ParsePackage(string dependencyId)
    {
        string name, version;

        // <url>@<version>#egg=<package-name>
        var m = EggMatch.Match(dependencyId);
        if (m.Success)
        {
            name = m.Groups["name"].Value;
            version = m.Groups["version"].Value;
        }
        else
        {
            var match = _dependencyExtractor.Match(dependencyId);
            name = match.Groups["package"].Value;

            // A missing version group is recorded as "latest".
            version = match.Groups["version"].Success ? match.Groups["version"].Value : "latest";
        }
        return new Package(PipRequirementsParser.NormalizePackageName(name), version);
    }

    private void AddPotentialPrivate(ICollection<Package> potentialPrivate, string requirementId)
    {
        if (_dependencyExtractor.IsMatch(requirementId))
        {
            potentialPrivate.Add(ParsePackage(requirementId));
        }
        else
        {
            // Lines the extractor rejects are only logged and are never counted as potentially
            // private.
            _logger.Info("Could not process dependency version correctly: \"" + requirementId + "\"");
        }
    }
}
