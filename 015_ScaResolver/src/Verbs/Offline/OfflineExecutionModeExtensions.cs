/*
 * Builds the offline-mode configuration by merging command-line flags with the configuration file,
 * where a set flag wins over the file value. The shared handlers run first because later steps
 * read EnableContainerScan and SastServer from the partly built result, and nothing in this method
 * sets those fields. Result paths are then made absolute, with directories created along the way
 * and a timestamped file name generated when only a directory is given.
 */
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.CommandLineArgs.PackageManagers;
using ScaResolver.Configuration;
using ScaResolver.Utils;
using Peldera.Infra;

namespace ScaResolver.Verbs.Offline;

public static class OfflineExecutionModeExtensions
{
    public static ScaResolverConfiguration HandleConfigurationFlags(this OfflineConfigurationFlags flags, 
        IScaResolverConfiguration configurationFile)
    {
        var configurationResult = new ScaResolverConfiguration { Mode = ExecutionMode.Offline, Errors = configurationFile.Errors};

        flags.HandleSastConfiguration(configurationResult, configurationFile);

        flags.HandleScanConfigurationFlags(configurationResult, configurationFile);

        flags.HandleCommonConfigurationFlags(configurationResult, configurationFile);

        flags.HandlePackageManagersConfigurationFlags(configurationResult, configurationFile, new FileSystem());

        // The resolver result path is required: if neither the flag nor the file gives one,
        // ThrowIfNull raises an ArgumentException.
        configurationResult.ResolverResultPath = (flags.ResolverResultPath.Or(configurationFile.ResolverResultPath)
            .AdjustResultsPath(flags.ProjectName, "sca"))
            .ThrowIfNull(nameof(configurationResult.ResolverResultPath));
        
        configurationResult.DisableDeltaScan = flags.DisableDeltaScan.Or(configurationFile.DisableDeltaScan, false);

        configurationResult.EnableSbomFirst = flags.EnableSbomFirst.Or(configurationFile.EnableSbomFirst, false);

        // SBOM settings are copied only when SBOM-first is enabled; otherwise they keep their
        // defaults.
        if (configurationResult.EnableSbomFirst)
        {
            configurationResult.SbomOutputName = flags.SbomOutputName.Or(configurationFile.SbomOutputName);

            configurationResult.SbomOutputPath = flags.SbomOutputPath.Or(configurationFile.SbomOutputPath);

            configurationResult.SbomPackagesOnly = flags.SbomPackagesOnly.Or(configurationFile.SbomPackagesOnly, false);
            
            configurationResult.SbomBinariesOnly = flags.SbomBinariesOnly.Or(configurationFile.SbomBinariesOnly, false);
        }

        if (configurationResult.EnableContainerScan)
        {
            // With no containers path anywhere, the file is placed beside the resolver result, so
            // "out/res.json" becomes "out/<project>-containers-<timestamp>.json". A containers
            // path that is given goes through AdjustResultsPath instead.
            configurationResult.ContainersResultPath = flags.ContainersResultPath is null
              && configurationFile.ContainersResultPath is null ?
              (flags.ResolverResultPath.Or(configurationFile.ResolverResultPath)
             .AdjustContainersResultsPath(flags.ProjectName, "containers")) :
             (flags.ContainersResultPath.Or(configurationFile.ContainersResultPath)
             .AdjustResultsPath(flags.ProjectName, "containers"));
        }

        // The SAST result path is resolved, and required, only when a SAST server is set.
        if (!configurationResult.SastServer.IsNullOrEmpty())
        {
            configurationResult.SastResultPath = (flags.SastResultPath.Or(configurationFile.SastResultPath)
                .AdjustResultsPath(flags.ProjectName, "sast"))
                .ThrowIfNull(nameof(configurationResult.SastResultPath));
        }
        return configurationResult;
    }

    private static string? AdjustResultsPath(this string? path, string? projectName, string type)
    {
        if (path.IsNullOrWhitespace())
        {
            return null;
        }

        path = Path.GetFullPath(path);

        // Any path containing ".json" is kept as the file path, and only its parent directory is
        // created. For example, "results/scan.json" keeps its name.
        if (path.Contains(".json"))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path) ?? string.Empty);

            return path;
        }

        // IsDirectory first creates the path as a directory, so a missing non-JSON path becomes a
        // folder that then receives a generated file name.
        if (!IsDirectory(path))
        {
            return path;
        }

        // The name follows the pattern project-type-yyyyMMdd-HHmmssfff.json in local time to the
        // millisecond, with "project-name" used when no project name is set.
        var fileName = $"{projectName ?? "project-name"}-{type}-{DateTime.Now:yyyyMMdd-HHmmssfff}.json";

        return Path.Combine(path, fileName);
    }

    private static string? AdjustContainersResultsPath(this string? path, string? projectName, string type)
    {
        if(path.IsNullOrWhitespace())
        {
            return null;
        }

        path = Path.GetFullPath(path);
        
        var resultFolderPath = Path.GetDirectoryName(path);
        var fileName = $"{projectName ?? "project-name"}-{type}-{DateTime.Now:yyyyMMdd-HHmmssfff}.json";

        // A .json path or a non-directory path is swapped for a generated name in its parent
        // folder, so the containers file never keeps the given file name.
        if (path.EndsWith(".json") || !IsDirectory(path))
        {
            return Path.Combine(resultFolderPath, fileName);
        }

        return Path.Combine(path, fileName);
    }

    private static bool IsDirectory(string path)
    {
        // Creating the directory first lets GetAttributes succeed for a path that did not exist
        // yet, and it leaves that directory on disk.
        Directory.CreateDirectory(path);

        return File.GetAttributes(path).HasFlag(FileAttributes.Directory);
    }
}
