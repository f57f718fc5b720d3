/*
 * Holds the version string and writes it to the log at info level.
 */
using Peldera.Logging.Abstractions.Interfaces;

namespace ScaResolver.Versioning;

public record ScaResolverVersionInfo(string Version)
{
    public void LogToolVersion(IExtendedLogger logger) => logger.Info($"ScaResolver version {Version}");
}
