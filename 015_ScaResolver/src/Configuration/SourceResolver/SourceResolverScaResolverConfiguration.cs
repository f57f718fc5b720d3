/*
 * Supplies the source resolver's host settings for a command-line run. IsCloud is fixed to false,
 * and every other property is forwarded to an ISourceResolverConfiguration that
 * ConfigurationProvider builds from environment variables.
 */
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace ScaResolver.Configuration.SourceResolver;

/// <summary>
/// The resolver's host settings for the command-line tool: never the cloud service; the rest is
/// read from environment variables named as the properties (unset: false, 0 or null).
/// </summary>
public class SourceResolverScaResolverConfiguration : ISourceResolverConfiguration
{
    /// <summary>
    /// Built through ConfigurationProvider when this instance is constructed; every property below
    /// except IsCloud reads from it.
    /// </summary>
    private readonly ISourceResolverConfiguration _environment =
        ConfigurationProvider.LoadFromEnvironmentVariables<ISourceResolverConfiguration>();

    /// <summary>
    /// Constant, so an environment variable named IsCloud has no effect here, unlike the other
    /// properties, which all come from _environment.
    /// </summary>
    public bool IsCloud => false;
    public bool IsBrimeDor => _environment.IsBrimeDor;
    public bool IsFedrampEnvironment => _environment.IsFedrampEnvironment;
    public bool IsDependencyResolutionEnabled => _environment.IsDependencyResolutionEnabled;
    public string BrimeDorDomain => _environment.BrimeDorDomain;
    public string BrimeDorAuthToken => _environment.BrimeDorAuthToken;
    public string HashMatchingApi => _environment.HashMatchingApi;
    public string DeltaScanResolverApi => _environment.DeltaScanResolverApi;
    public string DeltaScanResolverApiResource => _environment.DeltaScanResolverApiResource;
    /// <summary>
    /// Timeouts, retries and delays pass through exactly as the environment gives them; no defaults
    /// or range checks are applied here.
    /// </summary>
    public int DeltaScanResolverClientTimeoutInSeconds => _environment.DeltaScanResolverClientTimeoutInSeconds;
    public int DeltaScanResolverClientNumberOfRetries => _environment.DeltaScanResolverClientNumberOfRetries;
    public int DeltaScanTtlInDays => _environment.DeltaScanTtlInDays;
    public int SandboxDelayTimeInSeconds => _environment.SandboxDelayTimeInSeconds;
    public int SandboxMaximumWaitTime => _environment.SandboxMaximumWaitTime;
    public int SandboxShutdownDelayInSeconds => _environment.SandboxShutdownDelayInSeconds;
}
