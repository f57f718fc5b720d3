/*
 * SAST server credentials, project and result path, plus three minute counts that default to zero
 * in ScaResolverConfiguration.
 */
namespace ScaResolver.Configuration.Sast;

public interface ISastConfiguration
{
    string? SastServer { get; }
    string? SastUserName { get; }
    string? SastPassword { get; }
    string? SastProjectId { get; }
    string? SastProjectName { get; }
    string? SastResultPath { get; }
    int OldResultsThresholdMinutes { get; }
    int EngineResultsSendTimeOutMinutes { get; }
    int EngineResultsReceiveTimeOutMinutes { get; }
}
