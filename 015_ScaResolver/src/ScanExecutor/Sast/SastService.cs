/*
 * ScanSastScanAsync returns before any call when no server is set. Otherwise it hands the
 * arguments' credentials and SAST project id and name to the server provider.
 * ToggleExploitablePath passes straight to the projects client and is also used by
 * ScanSastScanAsync.
 */
using Peldera.Infra;
using Peldera.SastCorrelationInfra.Interfaces;
using ScaAppClient.ServiceClients.CxOneProjects;

namespace ScaResolver.ScanExecutor.Sast;

/// <summary>
/// Gets the SAST results correlated with a scan. When they are sent for an SCA project, that
/// project's exploitable-path analysis is switched on.
/// </summary>
public class SastService : ISastService
{
    private readonly ISastServerProvider _sastServerProvider;
    private readonly ICxOneProjectsClient _projectsClient;

    public SastService(ISastServerProvider sastServerProvider, ICxOneProjectsClient projectsClient)
    {
        _sastServerProvider = sastServerProvider;
        _projectsClient = projectsClient;
    }

    public async Task<string?> ScanSastScanAsync(SastScanArguments arguments, string sourcePath, Guid? scaProjectId = null)
    {
        // A missing or blank server name gives null without contacting anything.
        if (arguments.SastServer.IsNullOrWhitespace())
            return null;

        var results = await _sastServerProvider.GetLatestResultsAsync(arguments.SastServer, arguments.SastUserName,
            arguments.SastPassword, arguments.SastProjectId, arguments.SastProjectName);

        // Null results or no SCA project id leave the setting untouched; this method only ever
        // switches it on.
        if (results != null && scaProjectId.HasValue)
            await ToggleExploitablePath(scaProjectId.Value, true);

        return results;
    }

    public Task ToggleExploitablePath(Guid scaProjectId, bool enabled) =>
        _projectsClient.ToggleExploitablePath(scaProjectId, enabled);
}
