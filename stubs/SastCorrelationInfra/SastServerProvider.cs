// Stand-in for the SAST server client: each server is a folder under $SAST_STUB_DATA (default: <temp>/sast-stub)
// named after the server's host, holding projects.json ([{"Id":1,"Name":"..."}]) and one folder per project id
// whose newest file is the project's latest results (finished at the file's write time). Sign-in is not rebuilt:
// any non-empty user name and password are accepted. No SAST engine runs here, so results older than the
// old-results threshold (a non-positive threshold means no limit) are not returned.
using System.Text.Json;
using Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SastCorrelationInfra.Interfaces;

namespace Peldera.SastCorrelationInfra;

public class SastClientConfiguration : ISastClientConfiguration
{
    public int OldResultsThresholdMinutes { get; set; }
    public int EngineResultsSendTimeOut { get; set; }
    public int EngineResultsReceiveTimeOut { get; set; }
}

public class SastProviderRegistrar : Module
{
    public const string DataFolderVariable = "SAST_STUB_DATA";

    protected override void Load(ContainerBuilder builder)
    {
        var dataFolder = Environment.GetEnvironmentVariable(DataFolderVariable);
        builder.Register(_ => new ClientsProvider(string.IsNullOrWhiteSpace(dataFolder) ? Path.Combine(Path.GetTempPath(), "sast-stub") : dataFolder))
            .As<IClientsProvider>().SingleInstance();
    }
}

public class ClientsProvider : IClientsProvider
{
    private readonly string _dataFolder;

    public ClientsProvider(string dataFolder) => _dataFolder = dataFolder;

    public SastClient GetClient(string server, string userName, string password)
    {
        if (string.IsNullOrWhiteSpace(server)) throw new ArgumentException("No SAST server given.", nameof(server));
        if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            throw new UnauthorizedAccessException($"SAST server {server} refused the sign-in: user name and password are required.");
        var host = Uri.TryCreate(server, UriKind.Absolute, out var uri) && uri.Host.Length > 0 ? uri.Host : server;
        return new SastClient(Path.Combine(_dataFolder, host));
    }
}

public record SastProject(long Id, string Name);

public record SastResults(DateTime FinishedOn, string Content);

public class SastClient
{
    private readonly string _serverFolder;

    public SastClient(string serverFolder) => _serverFolder = serverFolder;

    public async Task<SastProject?> GetProjectAsync(string? projectId, string? projectName)
    {
        var projectsFile = Path.Combine(_serverFolder, "projects.json");
        if (!File.Exists(projectsFile)) return null;
        var projects = JsonSerializer.Deserialize<List<SastProject>>(await File.ReadAllTextAsync(projectsFile),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new();
        return projects.FirstOrDefault(p => string.IsNullOrWhiteSpace(projectId) ? p.Name == projectName : p.Id.ToString() == projectId.Trim());
    }

    public async Task<SastResults?> GetLatestResultsAsync(SastProject project)
    {
        var projectFolder = new DirectoryInfo(Path.Combine(_serverFolder, project.Id.ToString()));
        var latest = projectFolder.Exists ? projectFolder.GetFiles().MaxBy(f => f.LastWriteTimeUtc) : null;
        return latest == null ? null : new SastResults(latest.LastWriteTimeUtc, await File.ReadAllTextAsync(latest.FullName));
    }
}

public class SastServerProvider : ISastServerProvider
{
    private readonly IClientsProvider _clientsProvider;
    private readonly IExtendedLogger _logger;
    private readonly TimeSpan _oldResultsThreshold;
    private readonly Func<DateTime> _utcNow;

    public SastServerProvider(IClientsProvider clientsProvider, IExtendedLogger logger, TimeSpan oldResultsThreshold, Func<DateTime>? utcNow = null)
    {
        _clientsProvider = clientsProvider;
        _logger = logger;
        _oldResultsThreshold = oldResultsThreshold;
        _utcNow = utcNow ?? (() => DateTime.UtcNow);
    }

    public async Task<string?> GetLatestResultsAsync(string server, string userName, string password, string? projectId, string? projectName)
    {
        var client = _clientsProvider.GetClient(server, userName, password);
        var project = await client.GetProjectAsync(projectId, projectName);
        if (project == null)
        {
            _logger.Warning($"SAST project {(string.IsNullOrWhiteSpace(projectId) ? projectName : projectId)} was not found on {server}.");
            return null;
        }
        var results = await client.GetLatestResultsAsync(project);
        if (results == null)
        {
            _logger.Warning($"SAST project {project.Name} on {server} has no results.");
            return null;
        }
        if (_oldResultsThreshold > TimeSpan.Zero && _utcNow() - results.FinishedOn > _oldResultsThreshold)
        {
            _logger.Warning($"The latest results of SAST project {project.Name} (finished {results.FinishedOn:u}) are older than {_oldResultsThreshold.TotalMinutes} minutes, and no new SAST scan can be started here.");
            return null;
        }
        _logger.Info($"Got the latest results of SAST project {project.Name} from {server}.");
        return results.Content;
    }
}
