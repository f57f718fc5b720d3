/*
 * Merges the options shared by every verb with the configuration file into the result. Flags come
 * first, and proxies get parsing of their own.
 */
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

public static class CommonConfigurationFlagsExtensions
{
    public static void HandleCommonConfigurationFlags(this ICommonConfigurationFlags flags,
        ScaResolverConfiguration result, IScaResolverConfiguration file)
    {
        result.ProjectName = flags.ProjectName.Or(file.ProjectName);
        result.LogLevel = flags.LogLevel.Or(file.LogLevel);
        result.LogsDirectory = flags.LogsDirectory.Or(file.LogsDirectory);
        result.Quiet = flags.Quiet.Or(file.Quiet, false);
        result.BypassExitCode = flags.BypassExitCode.Or(file.BypassExitCode, false);
        result.BreakOnManifestFailure = flags.BreakOnManifestFailure.Or(file.BreakOnManifestFailure, false);
        // Proxies given on the command line are parsed from their text form and replace the file's
        // proxies entirely; when none are given, the file's list is kept.
        result.Proxies = flags.Proxies.Any() ? ProxyArgumentsParser.ParseProxies(flags.Proxies.ToList()) : file.Proxies;
    }
}
