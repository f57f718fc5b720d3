namespace ScaResolver.Configuration;

/// <summary>
/// Settings that may come from a command-line flag or from the configuration file.
/// </summary>
public interface IMultiSourceConfiguration
{
    string? Username { get; }
    string? Password { get; }
    string? Account { get; }
    string? SsoProviderName { get; }
    string? SaveEvidencePath { get; }
    bool DisableEvidenceCloudAnalysis { get; }
    string LogLevel { get; }
    string? PrivateDependencyName { get; }
    string? PrivateDependencyVersion { get; }
    string? PrivateDependencyType { get; }
}
