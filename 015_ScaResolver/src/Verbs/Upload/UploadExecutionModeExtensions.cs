/*
 * Builds the upload run's configuration. A fresh ScaResolverConfiguration is stamped Upload with
 * the file's Errors, filled by the SAST, common and cloud handlers only, and then given the four
 * saved-file paths from the flags or the file.
 */
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.Verbs.Upload;

public static class UploadExecutionModeExtensions
{
    public static ScaResolverConfiguration HandleConfigurationFlags(this UploadConfigurationFlags flags,
        IScaResolverConfiguration configurationFile)
    {
        var configurationResult = new ScaResolverConfiguration { Mode = ExecutionMode.Upload, Errors = configurationFile.Errors };

        flags.HandleSastConfiguration(configurationResult, configurationFile);
        flags.HandleCommonConfigurationFlags(configurationResult, configurationFile);
        flags.HandleScaConfigurationFlags(configurationResult, configurationFile);

        // Only this path goes through ThrowIfNull, given the property's name; the other three
        // paths get no such check here.
        configurationResult.ResolverResultPath = flags.ResolverResultPath.Or(configurationFile.ResolverResultPath)
            .ThrowIfNull(nameof(configurationResult.ResolverResultPath));
        configurationResult.ManifestsPath = flags.ManifestsPath.Or(configurationFile.ManifestsPath);
        configurationResult.ContainersResultPath = flags.ContainersResultPath.Or(configurationFile.ContainersResultPath);
        configurationResult.SastResultPath = flags.SastResultPath.Or(configurationFile.SastResultPath);

        return configurationResult;
    }
}
