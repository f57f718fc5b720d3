/*
 * Merges the scan options with the configuration file into the result, taking each flag first. The
 * scan path must come from one of the two sources and is made absolute.
 */
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

public static class ScanConfigurationFlagsExtensions
{
    public static void HandleScanConfigurationFlags(this IScanConfigurationFlags flags,
        ScaResolverConfiguration result, IScaResolverConfiguration file)
    {
        // Made absolute, as the resolvers join it with paths of their own.
        result.ScanPath = Path.GetFullPath(flags.ScanPath.Or(file.ScanPath).ThrowIfNull(nameof(result.ScanPath)));
        // Kept as the raw comma-separated string; nothing here splits it.
        result.ExcludePatterns = flags.ExcludePatterns.Or(file.ExcludePatterns);
        result.OverrideDefaultExcludes = flags.OverrideDefaultExcludes.Or(file.OverrideDefaultExcludes, false);
        result.IgnoreDevDependencies = flags.IgnoreDevDependencies.Or(file.IgnoreDevDependencies, false);
        result.IgnoreTestDependencies = flags.IgnoreTestDependencies.Or(file.IgnoreTestDependencies, false);
        result.ExtractArchives = flags.ExtractArchives.Or(file.ExtractArchives);
        // The extensions are chosen first, flags or else the file, and only then parsed, so the
        // file's entries get the same parsing.
        result.IncludeArchiveFiles = IncludeArchiveFilesParser.Parse(flags.IncludeArchiveFiles.OrIfEmpty(file.IncludeArchiveFiles).ToList());
        result.IncludeExtensionlessArchives = flags.IncludeExtensionlessArchives.Or(file.IncludeExtensionlessArchives, false);
        // Zero is the default passed to Or, matching what an absent integer option reads as.
        result.ExtractDepth = flags.ExtractDepth.Or(file.ExtractDepth, 0);
        result.EnableContainerScan = flags.EnableContainerScan.Or(file.EnableContainerScan, false);
        // The chosen image list is passed through Trim, as with the other list options.
        result.ContainersImages = flags.ContainersImages.OrIfEmpty(file.ContainersImages).Trim();
        result.DisableParameterSanitization = flags.DisableParameterSanitization.Or(file.DisableParameterSanitization, false);
        result.PrivateDependencyName = flags.PrivateDependencyName.Or(file.PrivateDependencyName);
        result.PrivateDependencyVersion = flags.PrivateDependencyVersion.Or(file.PrivateDependencyVersion);
        // The private dependency values are copied as given; nothing here looks up the environment
        // variables the help text mentions.
        result.PrivateDependencyType = flags.PrivateDependencyType.Or(file.PrivateDependencyType);
    }
}
