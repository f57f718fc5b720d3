/*
 * Fills the result's SAST settings, and for each one a given flag wins over the configuration
 * file's value.
 */
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.CommandLineArgs.CloudConfiguration;

public static class SastConfigurationFlagsExtensions
{
    public static void HandleSastConfiguration(this ISastConfigurationFlags flags,
        ScaResolverConfiguration result, IScaResolverConfiguration file)
    {
        result.SastServer = flags.SastServer.Or(file.SastServer);
        result.SastUserName = flags.SastUserName.Or(file.SastUserName);
        result.SastPassword = flags.SastPassword.Or(file.SastPassword);
        result.SastProjectId = flags.SastProjectId.Or(file.SastProjectId);
        result.SastProjectName = flags.SastProjectName.Or(file.SastProjectName);
        // These three timeouts have no command-line options, so they are always copied from the
        // file as they are.
        result.OldResultsThresholdMinutes = file.OldResultsThresholdMinutes;
        result.EngineResultsSendTimeOutMinutes = file.EngineResultsSendTimeOutMinutes;
        result.EngineResultsReceiveTimeOutMinutes = file.EngineResultsReceiveTimeOutMinutes;
    }
}
