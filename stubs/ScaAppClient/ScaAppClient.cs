// Stand-in for the cloud risk service client: the calls the scan tool makes, answered from the data folder
// (see StubData). Sign-in is not rebuilt: any non-empty user, password and account are accepted.
using Autofac;
using ImageResolver.Domain;
using Peldera.SourceResolver;
using Peldera.SourceResolver.ScaResolver.ManifestFiles;
using Peldera.SourceResolver.ScanResults;
using ScaAppClient.Exceptions;
using ScaAppClient.ServiceClients.BffClient.RiskReport;
using ScaAppClient.ServiceClients.BrimeDorProjects;
using ScaAppClient.ServiceClients.PolicyManagement.DTO;
using ScaAppClient.ServiceClients.AccessControl;
using ScaAppClient.ServiceClients.ReportExporter;
using ScaAppClient.ServiceClients.RiskReport.DTO;

namespace ScaAppClient;

public interface IScaAppClientConfiguration
{
    int OldResultsThresholdMinutes { get; }
    int EngineResultsSendTimeOutMinutes { get; }
    int EngineResultsReceiveTimeOutMinutes { get; }
}

// Offline is the status of a scan whose analysis is complete, so it is the same value as Success.
public enum ScanStatusCode
{
    Success,
    Offline = Success
}

public class ScaAppResult
{
    public Guid ScanId { get; set; }
    public Guid RiskReportId { get; set; }
    public ScanStatusCode ScanStatusCode { get; set; }
    public RiskReportSummaryDto? RiskReportSummary { get; set; }
    public IReadOnlyCollection<RiskReportWarningDto>? RiskReportWarnings { get; set; }
    public string? RiskReportUrl { get; set; }
    public IReadOnlyCollection<PolicyDto> PolicyEvaluation { get; set; } = new List<PolicyDto>();
}

public interface IScaAppClient
{
    Task AuthenticateAsync(AccessControlCredentials credentials);
    Task<Guid> GetOrCreateProjectAsync(string projectName);
    Task<ScaAppResult> AnalyzeRiskAsync(SourceResolverResult sourceResolverResult, string? sastResults, ContainerResolution? containerResolution,
        Guid projectId, string? version, IReadOnlyCollection<ManifestFile> manifests, IEnumerable<string> scanTags);
    Task<RiskReportSummaryDto> GetRiskReportSummaryAsync(Guid riskReportId);
    Task<IReadOnlyCollection<RiskReportWarningDto>> GetRiskReportWarningsAsync(Guid riskReportId);
    Task<IReadOnlyCollection<PolicyDto>> GetPolicyEvaluationAsync(Guid scanId);
}

public class ScaAppClient : IScaAppClient
{
    public Task AuthenticateAsync(AccessControlCredentials credentials)
    {
        if (!string.IsNullOrWhiteSpace(credentials.SsoProviderName))
            throw new SsoNotSupportedException($"sign-in through {credentials.SsoProviderName} is not supported by the risk service stand-in.");
        if (new[] { credentials.Username, credentials.Password, credentials.Account }.Any(string.IsNullOrWhiteSpace))
            throw new AuthenticationFailedException("user name, password and account are all required.");
        return Task.CompletedTask;
    }

    public Task<Guid> GetOrCreateProjectAsync(string projectName)
    {
        var projects = StubData.Projects();
        var project = projects.FirstOrDefault(p => p.Name == projectName);
        if (project == null)
        {
            projects.Add(project = new StubProject(Guid.NewGuid(), projectName));
            StubData.Write("projects.json", projects);
        }
        return Task.FromResult(project.Id);
    }

    public Task<ScaAppResult> AnalyzeRiskAsync(SourceResolverResult sourceResolverResult, string? sastResults, ContainerResolution? containerResolution,
        Guid projectId, string? version, IReadOnlyCollection<ManifestFile> manifests, IEnumerable<string> scanTags)
    {
        var result = new ScaAppResult { ScanId = Guid.NewGuid(), RiskReportId = Guid.NewGuid(), ScanStatusCode = ScanStatusCode.Success };
        var warnings = RiskReportWarningProvider.GenerateRiskReportWarnings(sourceResolverResult).GroupBy(w => w.WarningCode)
            .Select(g => new RiskReportWarningDto { WarningCode = g.Key, AffectedFiles = g.Select(w => w.AffectedFile).ToList() }).ToList();
        StubData.Write($"scans/{result.ScanId}_{result.RiskReportId}.json", new
        {
            result.ScanId, result.RiskReportId, ProjectId = projectId, Version = version, Tags = scanTags, CreatedOn = DateTime.UtcNow,
            ResolverResult = sourceResolverResult, SastResults = sastResults, Containers = containerResolution, Manifests = manifests, Warnings = warnings
        });
        return Task.FromResult(result);
    }

    public Task<RiskReportSummaryDto> GetRiskReportSummaryAsync(Guid riskReportId) =>
        Task.FromResult(StubData.Summary(StubData.FindScan(Guid.Empty, riskReportId)));

    public Task<IReadOnlyCollection<RiskReportWarningDto>> GetRiskReportWarningsAsync(Guid riskReportId) =>
        Task.FromResult<IReadOnlyCollection<RiskReportWarningDto>>(StubData.FindScan(Guid.Empty, riskReportId)["Warnings"]?.ToObject<List<RiskReportWarningDto>>() ?? new());

    public Task<IReadOnlyCollection<PolicyDto>> GetPolicyEvaluationAsync(Guid scanId) =>
        Task.FromResult<IReadOnlyCollection<PolicyDto>>(StubData.EvaluatePolicies(StubData.FindScan(scanId)));
}

public class ScaAppClientRegistrar : Module
{
    private readonly IScaAppClientConfiguration _configuration;

    public ScaAppClientRegistrar(IScaAppClientConfiguration configuration) => _configuration = configuration;

    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterInstance(_configuration).As<IScaAppClientConfiguration>();
        builder.RegisterType<RiskReportExporter>().As<IRiskReportExporter>();
        builder.RegisterType<BrimeDorProjectsClient>().As<IBrimeDorProjectsClient>();
    }
}
