/*
 * Builds the online run's configuration from the parsed flags and the loaded file. A fresh
 * ScaResolverConfiguration is stamped with Online and the file's Errors, filled by five shared
 * handlers, and then given the online-only settings.
 */
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.CommandLineArgs.PackageManagers;
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.Verbs.Online;

public static class OnlineExecutionModeExtensions
{
    public static ScaResolverConfiguration HandleConfigurationFlags(this OnlineConfigurationFlags flags,
        IScaResolverConfiguration configurationFile)
    {
        // Errors is copied so that a YAML parse failure reported by the loader still reaches the
        // run.
        var configurationResult = new ScaResolverConfiguration { Mode = ExecutionMode.Online, Errors = configurationFile.Errors };

        flags.HandleSastConfiguration(configurationResult, configurationFile);
        flags.HandleScanConfigurationFlags(configurationResult, configurationFile);
        flags.HandleCommonConfigurationFlags(configurationResult, configurationFile);
        flags.HandlePackageManagersConfigurationFlags(configurationResult, configurationFile, new FileSystem());
        flags.HandleScaConfigurationFlags(configurationResult, configurationFile);

        configurationResult.SaveEvidencePath = flags.SaveEvidencePath.Or(configurationFile.SaveEvidencePath);
        // These two bool switches pass false to Or as an extra argument, which the string path
        // above does not.
        configurationResult.DisableEvidenceCloudAnalysis = flags.DisableEvidenceCloudAnalysis.Or(configurationFile.DisableEvidenceCloudAnalysis, false);
        configurationResult.NoUploadManifest = flags.NoUploadManifest.Or(configurationFile.NoUploadManifest, false);

        // Reads the result, not the flags, so it depends on the handlers above having set
        // EnableContainerScan. Moving this block before them would leave ContainersResultPath
        // unset, because a new instance starts with false.
        if (configurationResult.EnableContainerScan)
        {
            configurationResult.ContainersResultPath = flags.ContainersResultPath.Or(configurationFile.ContainersResultPath);
        }

        return configurationResult;
    }
}
