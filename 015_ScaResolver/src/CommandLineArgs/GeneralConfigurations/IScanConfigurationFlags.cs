/*
 * Options that choose what is scanned and how: the scan path and exclusions, which dependency
 * kinds to leave out, archive extraction, container images, argument handling and the identity of
 * the project's own package. ScanConfigurationFlagsExtensions merges them with the configuration
 * file, preferring each option that was given.
 */
using CommandLine;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

public interface IScanConfigurationFlags
{
    [Option('s', "scan-path", HelpText = "Folder to scan.")]
    string? ScanPath { get; set; }

    /// <summary>
    /// A single comma-separated string, unlike the list options; it is passed on unsplit.
    /// </summary>
    [Option('e', "exclude-patterns", HelpText = "Comma-separated glob patterns of paths to leave out.")]
    string? ExcludePatterns { get; set; }

    [Option("override-default-excludes", HelpText = "Use only the given exclude patterns, not the default ones.")]
    bool OverrideDefaultExcludes { get; set; }

    [Option("ignore-dev-dependencies", HelpText = "Leave out development dependencies.")]
    bool IgnoreDevDependencies { get; set; }

    [Option("ignore-test-dependencies", HelpText = "Leave out test dependencies.")]
    bool IgnoreTestDependencies { get; set; }

    [Option("extract-archives", HelpText = "Archives to extract before scanning.")]
    string? ExtractArchives { get; set; }

    /// <summary>
    /// A list of extensions, which IncludeArchiveFilesParser parses after the merge.
    /// </summary>
    [Option("include-archive-files", HelpText = "Extensions of the archive files to extract.")]
    IEnumerable<string> IncludeArchiveFiles { get; set; }

    [Option("include-extensionless-archives", HelpText = "Also extract archives without an extension.")]
    bool IncludeExtensionlessArchives { get; set; }

    /// <summary>
    /// An absent option reads as 0, the value the merge passes to Or as the default.
    /// </summary>
    [Option("extract-depth", HelpText = "How deep nested archives are extracted (default 1).")]
    int ExtractDepth { get; set; }

    [Option("enable-container-scan", HelpText = "Also resolve the packages of the container images the project uses.")]
    bool EnableContainerScan { get; set; }

    /// <summary>
    /// Several values allowed; an empty list falls back to the file's images.
    /// </summary>
    [Option("containers-images", HelpText = "Container images to resolve besides those found in the project.")]
    IEnumerable<string> ContainersImages { get; set; }

    [Option("disable-parameter-sanitization", HelpText = "Pass package-manager arguments as given.")]
    bool DisableParameterSanitization { get; set; }

    [Option("private-dependency-name", HelpText = "Name of the package the project is (or an environment variable holding it).")]
    string? PrivateDependencyName { get; set; }

    [Option("private-dependency-version", HelpText = "Version of the package the project is (or an environment variable holding it).")]
    string? PrivateDependencyVersion { get; set; }

    /// <summary>
    /// The accepted values are the DependencyType names other than Unknown and Manifest, compared
    /// without regard to case.
    /// </summary>
    [Option("private-dependency-type", HelpText = "Type of the package the project is (or an environment variable holding it).")]
    string? PrivateDependencyType { get; set; }
}
