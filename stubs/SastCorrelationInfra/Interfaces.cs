// Stand-in for the SAST server client library's contracts: what the scan tool registers and calls.
namespace Peldera.SastCorrelationInfra.Interfaces;

public interface ISastClientConfiguration
{
    int OldResultsThresholdMinutes { get; }
    int EngineResultsSendTimeOut { get; }
    int EngineResultsReceiveTimeOut { get; }
}

public interface IClientsProvider
{
    SastClient GetClient(string server, string userName, string password);
}

public interface ISastServerProvider
{
    Task<string?> GetLatestResultsAsync(string server, string userName, string password, string? projectId, string? projectName);
}
