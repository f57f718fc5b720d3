/*
 * Read-only host settings: flags for cloud, BrimeDor, FedRAMP and dependency resolution, the
 * BrimeDor domain and token, the hash-matching and delta-scan resolver endpoints with their client
 * timeout, retry count and TTL in days, and sandbox timing values.
 */
namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

/// <summary>
/// Settings of the host running the resolver (cloud service or command-line tool).
/// </summary>
public interface ISourceResolverConfiguration
{
    bool IsCloud { get; }
    bool IsBrimeDor { get; }
    bool IsFedrampEnvironment { get; }
    bool IsDependencyResolutionEnabled { get; }
    string BrimeDorDomain { get; }
    string BrimeDorAuthToken { get; }
    string HashMatchingApi { get; }
    string DeltaScanResolverApi { get; }
    string DeltaScanResolverApiResource { get; }
    int DeltaScanResolverClientTimeoutInSeconds { get; }
    int DeltaScanResolverClientNumberOfRetries { get; }
    int DeltaScanTtlInDays { get; }
    int SandboxDelayTimeInSeconds { get; }
    int SandboxMaximumWaitTime { get; }
    int SandboxShutdownDelayInSeconds { get; }
}
