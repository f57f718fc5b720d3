/*
 * Merges the package-manager options with the configuration file into the result, taking each flag
 * first. It also points a NuGet CLI folder at the nuget.exe inside it.
 */
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.CommandLineArgs.PackageManagers;

public static class PackageManagersConfigurationFlagsExtensions
{
    public static void HandlePackageManagersConfigurationFlags(this IPackageManagersConfigurationFlags flags,
        ScaResolverConfiguration result, IScaResolverConfiguration file, IFileSystem fileSystem)
    {
        // Uses ?? because the Python version is a nullable enum.
        result.PythonVersion = flags.PythonVersion ?? file.PythonVersion;
        // Each Gradle list takes the flags' entries when there are any, and otherwise the file's;
        // the chosen list is then passed through Trim.
        result.GradleDevDependenciesScopes = flags.GradleDevDependenciesScopes.OrIfEmpty(file.GradleDevDependenciesScopes).Trim();
        result.GradlePluginDependenciesScopes = flags.GradlePluginDependenciesScopes.OrIfEmpty(file.GradlePluginDependenciesScopes).Trim();
        result.GradleIncludeScopes = flags.GradleIncludeScopes.OrIfEmpty(file.GradleIncludeScopes).Trim();
        result.GradleExcludedScopes = flags.GradleExcludedScopes.OrIfEmpty(file.GradleExcludedScopes).Trim();
        result.GradleModulesToIgnore = flags.GradleModulesToIgnore.OrIfEmpty(file.GradleModulesToIgnore).Trim();
        result.GradleModulesToInclude = flags.GradleModulesToInclude.OrIfEmpty(file.GradleModulesToInclude).Trim();
        // These two settings have no command-line options, so they come only from the file.
        result.AdditionalScanArguments = file.AdditionalScanArguments;
        result.AdditionalManifestPatterns = file.AdditionalManifestPatterns;
        result.NetRcPath = flags.NetRcPath.Or(file.NetRcPath);
        result.IvyReportTarget = flags.IvyReportTarget.Or(file.IvyReportTarget);
        result.IvyReportFilesDir = flags.IvyReportFilesDir.Or(file.IvyReportFilesDir);
        result.PipDepTreeVersion = flags.PipDepTreeVersion.Or(file.PipDepTreeVersion);
        result.GraphvizVersion = flags.GraphvizVersion.Or(file.GraphvizVersion);

        // A folder given as the NuGet CLI path points to the nuget.exe inside it.
        var nugetCliPath = flags.NugetCliPath.Or(file.NugetCliPath);
        // Example: the folder "tools" holding nuget.exe becomes "tools/nuget.exe"; when the search
        // finds no nuget.exe, the given path is kept, and no path leaves the result null.
        result.NugetCliPath = nugetCliPath is null ? null : fileSystem.EnumerateFiles(nugetCliPath, "nuget.exe").FirstOrDefault() ?? nugetCliPath;
    }
}
