// Stand-in for the cloud risk service's report download: builds the report of a stored scan (sections Summary,
// Packages, Policies, Warnings; reportContent keeps only those it names) and writes one file per extension asked
// for (json, xml, or csv: the package table) into reportPath. Only the "Risk" report type exists here.
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using ScaAppClient.Exceptions;

namespace ScaAppClient.ServiceClients.ReportExporter;

public interface IRiskReportExporter
{
    Task DownloadReports(Guid scanId, string projectName, string? reportPath, string? reportType, IEnumerable<string>? reportExtensions, IEnumerable<string>? reportContent);
}

public class RiskReportExporter : IRiskReportExporter
{
    private readonly IExtendedLogger _logger;

    public RiskReportExporter(IExtendedLogger logger) => _logger = logger;

    public async Task DownloadReports(Guid scanId, string projectName, string? reportPath, string? reportType, IEnumerable<string>? reportExtensions, IEnumerable<string>? reportContent)
    {
        var extensions = reportExtensions?.Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e.Trim().TrimStart('.').ToLowerInvariant()).ToList();
        if (scanId == Guid.Empty || extensions is not { Count: > 0 }) return;
        var type = string.IsNullOrWhiteSpace(reportType) ? "Risk" : reportType.Trim();
        if (!type.Equals("Risk", StringComparison.OrdinalIgnoreCase))
            throw new ScaAppClientException($"Report type {type} is not available from the risk service stand-in.");

        var scan = StubData.FindScan(scanId);
        var packages = StubData.Packages(scan);
        var hits = StubData.Hits(packages);
        var report = new JObject
        {
            ["ProjectName"] = projectName, ["ScanId"] = scanId, ["ReportType"] = type,
            ["Summary"] = JToken.FromObject(StubData.Summary(scan)),
            ["Packages"] = JToken.FromObject(packages.Select(p => new { p.Name, p.Version, p.IsDirect, Advisories = hits.Where(h => h.Package == p).Select(h => h.Advisory) })),
            ["Policies"] = JToken.FromObject(StubData.EvaluatePolicies(scan)),
            ["Warnings"] = scan["Warnings"]
        };
        var content = reportContent?.Where(c => !string.IsNullOrWhiteSpace(c)).ToList();
        if (content is { Count: > 0 })
            foreach (var section in new[] { "Summary", "Packages", "Policies", "Warnings" }.Where(s => !content.Contains(s, StringComparer.OrdinalIgnoreCase)))
                report.Remove(section);

        var folder = string.IsNullOrWhiteSpace(reportPath) ? Directory.GetCurrentDirectory() : reportPath;
        Directory.CreateDirectory(folder);
        foreach (var extension in extensions.Distinct())
        {
            var text = extension switch
            {
                "json" => report.ToString(),
                "xml" => JsonConvert.DeserializeXNode(report.ToString(), "Report")!.ToString(),
                "csv" => packages.Aggregate(new StringBuilder().AppendLine("Name,Version,IsDirect,Advisories"), (csv, p) => csv.AppendLine(string.Join(",",
                    new[] { p.Name, p.Version, p.IsDirect.ToString(), string.Join("; ", hits.Where(h => h.Package == p).Select(h => $"{h.Advisory.Kind ?? "Vulnerability"} {h.Advisory.Severity}")) }
                        .Select(f => "\"" + f.Replace("\"", "\"\"") + "\"")))).ToString(),
                _ => throw new ScaAppClientException($"Report extension {extension} is not available from the risk service stand-in.")
            };
            var file = Path.Combine(folder, $"{projectName}_{type}Report.{extension}");
            await File.WriteAllTextAsync(file, text);
            _logger.Info($"Report saved to {file}");
        }
    }
}
