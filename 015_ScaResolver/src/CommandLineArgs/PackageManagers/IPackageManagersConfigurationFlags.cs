/*
 * Options specific to package managers: the Python version, Gradle configurations and modules,
 * NuGet, .netrc, Ivy reports and the tool versions to install.
 * PackageManagersConfigurationFlagsExtensions merges them with the configuration file.
 */
using CommandLine;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace ScaResolver.CommandLineArgs.PackageManagers;

public interface IPackageManagersConfigurationFlags
{
    /// <summary>
    /// Nullable, so an absent option falls back to the file's Python version.
    /// </summary>
    [Option("python-version", HelpText = "Python2 or Python3, for every Python project.")]
    PythonVersion? PythonVersion { get; set; }

    /// <summary>
    /// The Gradle list options take several values; an empty list falls back to the file's list.
    /// </summary>
    [Option("gradle-dev-dependencies-scopes", HelpText = "Gradle configurations holding development dependencies.")]
    IEnumerable<string> GradleDevDependenciesScopes { get; set; }

    [Option("gradle-plugin-dependencies-scopes", HelpText = "Gradle configurations holding plugin dependencies.")]
    IEnumerable<string> GradlePluginDependenciesScopes { get; set; }

    [Option("gradle-include-scopes", HelpText = "Gradle configurations to resolve.")]
    IEnumerable<string> GradleIncludeScopes { get; set; }

    [Option("gradle-exclude-scopes", HelpText = "Gradle configurations to leave out.")]
    IEnumerable<string> GradleExcludedScopes { get; set; }

    /// <summary>
    /// The ignore and include module lists are filled independently; the merge neither checks nor
    /// resolves overlaps between them.
    /// </summary>
    [Option("gradle-modules-to-ignore", HelpText = "Gradle modules to leave out.")]
    IEnumerable<string> GradleModulesToIgnore { get; set; }

    [Option("gradle-modules-to-include", HelpText = "Gradle modules to resolve.")]
    IEnumerable<string> GradleModulesToInclude { get; set; }

    /// <summary>
    /// A folder is accepted here as well: the merge looks for nuget.exe inside it.
    /// </summary>
    [Option("nuget-cli-path", HelpText = "The NuGet CLI, or the folder holding it.")]
    string? NugetCliPath { get; set; }

    [Option("netrc-path", HelpText = ".netrc file with the package registries' credentials.")]
    string? NetRcPath { get; set; }

    [Option("ivy-report-target", HelpText = "Ant target that writes the Ivy report.")]
    string? IvyReportTarget { get; set; }

    [Option("ivy-report-files-dir", HelpText = "Folder of the Ivy report files.")]
    string? IvyReportFilesDir { get; set; }

    [Option("pipdeptree-version", HelpText = "pipdeptree version to install.")]
    string? PipDepTreeVersion { get; set; }

    [Option("graphviz-version", HelpText = "graphviz version to install.")]
    string? GraphvizVersion { get; set; }
}
