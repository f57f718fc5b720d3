using Nest;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Interfaces.ElasticClient;
using Peldera.SourceResolver.Interfaces.PredictScanTime;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.PredictScanTime;

/// <summary>
/// Estimates a scan's duration from the latest execution-time metric lines of past scans kept in
/// Elasticsearch (this environment's, leaving out the excluded tenants), and logs it. Without a client nothing is
/// estimated.
/// </summary>
public sealed class PredictScanTimeService : IPredictScanTimeService
{
    private const int PastMetrics = 20;

    private readonly IScaElasticClient _scaElasticClient;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;

    public PredictScanTimeService(IScaElasticClient scaElasticClient, IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger)
    {
        _scaElasticClient = scaElasticClient;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _logger = logger;
    }

    /// <summary>
    /// From the project's own past scan times; false when it has none.
    /// </summary>
    public async Task<bool> LogEstimatedScanTime()
    {
        var times = await GetPastValues("ScanTime", "project_id", _scanArguments.ProjectId.ToString());
        if (times.Count == 0)
        {
            return false;
        }

        LogEstimate(times.Average());
        return true;
    }

    /// <summary>
    /// Each manifest counts as long as its package manager's resolutions took on average.
    /// </summary>
    public async Task LogEstimatedScanTime(IEnumerable<ManifestResolvingConfiguration> manifests)
    {
        var estimate = 0.0;
        foreach (var moduleType in manifests.GroupBy(m => m.ResolveOptions.DependencyType.DependencyTypeToResolvingModuleType().ToString()))
        {
            var times = await GetPastValues(FolderScanMeasuredActionNames.DependencyResolver, "package_manager", moduleType.Key);
            estimate += times.Count == 0 ? 0 : times.Average() * moduleType.Count();
        }

        if (estimate > 0)
        {
            LogEstimate(estimate);
        }
    }

    private void LogEstimate(double milliseconds) =>
        _logger.Info($"Estimated scan time: {TimeSpan.FromMilliseconds(milliseconds):g}");

    private async Task<IReadOnlyCollection<double>> GetPastValues(string metricName, string dimension, string value)
    {
        if (_scaElasticClient.ElasticClient == null)
        {
            return [];
        }

        var response = await _scaElasticClient.ElasticClient.SearchAsync<MetricDocument>(search => search
            .Size(PastMetrics)
            .Sort(s => s.Descending("timestamp"))
            .Query(q => q.Bool(b => b
                .Filter(f => f.Term("Name.keyword", metricName),
                    f => f.Term("environment.keyword", _scaElasticClient.Environment),
                    f => f.Term($"Dimensions.{dimension}.keyword", value))
                .MustNot(n => n.Terms(t => t.Field("Dimensions.tenant_id.keyword").Terms(_scaElasticClient.ExcludedTenants))))));
        if (!response.IsValid)
        {
            _logger.Warning($"Could not read past {metricName} metrics", response.OriginalException);
            return [];
        }

        return response.Documents.Select(d => d.Value).ToList();
    }

    /// <summary>
    /// A metric line as indexed: its value (milliseconds).
    /// </summary>
    public sealed class MetricDocument
    {
        [PropertyName("Value")]
        public double Value { get; set; }
    }
}
