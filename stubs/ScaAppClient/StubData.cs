// Stand-in for the cloud risk service's storage and analysis. Everything lives in the folder named by
// $SCA_APP_STUB_DATA (default: <temp>/sca-app-stub): projects.json, scans/<scanId>_<riskReportId>.json (one per
// uploaded scan), and the files a user may add: advisories.json ([{"Package","Version" (null or "*" = any),
// "Severity" (Critical/High/Medium/Low/Info), "Kind" (Vulnerability (default)/Outdated/Legal)}]) and policies.json
// (a list of PolicyDto whose rules name a Kind and a MinSeverity).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScaAppClient.Dtos;
using ScaAppClient.Exceptions;
using ScaAppClient.ServiceClients.BffClient.RiskReport;
using ScaAppClient.ServiceClients.PolicyManagement.DTO;

namespace ScaAppClient;

internal record StubProject(Guid Id, string Name, bool ExploitablePath = false);

internal record Package(string Name, string Version, bool IsDirect);

internal record Advisory(string Package, string? Version, string? Severity, string? Kind)
{
    public bool Matches(Package package) => string.Equals(Package, package.Name, StringComparison.OrdinalIgnoreCase) && (Version is null or "*" || Version == package.Version);
    public bool Is(string kind) => string.Equals(Kind ?? "Vulnerability", kind, StringComparison.OrdinalIgnoreCase);
}

internal static class StubData
{
    public const string DataFolderVariable = "SCA_APP_STUB_DATA";
    private static readonly string[] Severities = { "Info", "Low", "Medium", "High", "Critical" };
    private static readonly JsonSerializerSettings Settings = new() { Formatting = Formatting.Indented, ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

    private static string Root => Environment.GetEnvironmentVariable(DataFolderVariable) is { Length: > 0 } folder ? folder : Path.Combine(Path.GetTempPath(), "sca-app-stub");

    public static T? Read<T>(string file) => File.Exists(Path.Combine(Root, file)) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(Root, file))) : default;

    public static void Write(string file, object value)
    {
        var path = Path.Combine(Root, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonConvert.SerializeObject(value, Settings));
    }

    public static List<StubProject> Projects() => Read<List<StubProject>>("projects.json") ?? new();

    public static JObject FindScan(Guid scanId, Guid riskReportId = default)
    {
        var folder = Path.Combine(Root, "scans");
        var pattern = scanId != Guid.Empty ? $"{scanId}_*.json" : $"*_{riskReportId}.json";
        var file = Directory.Exists(folder) ? Directory.GetFiles(folder, pattern).FirstOrDefault() : null;
        return file != null ? JObject.Parse(File.ReadAllText(file)) : throw new ScaAppClientException($"The risk service stand-in holds no scan {(scanId != Guid.Empty ? scanId : riskReportId)}.");
    }

    // Resolved packages of the stored resolver result, each once, direct if any manifest has it as direct.
    public static List<Package> Packages(JObject scan) =>
        Items(Get(Get(scan, "ResolverResult"), "DependencyResolutionResults")).SelectMany(r => Items(Get(r, "Dependencies")))
            .Select(d => (Name: (string?)(Get(Get(d, "Id"), "Name") ?? Get(d, "Name")), Version: (string?)(Get(Get(d, "Id"), "Version") ?? Get(d, "Version")) ?? "", IsDirect: (bool?)Get(d, "IsDirect") ?? false))
            .Where(d => d.Name != null).GroupBy(d => (d.Name, d.Version)).Select(g => new Package(g.Key.Name!, g.Key.Version, g.Any(d => d.IsDirect))).ToList();

    public static List<(Package Package, Advisory Advisory)> Hits(IEnumerable<Package> packages)
    {
        var advisories = Read<List<Advisory>>("advisories.json") ?? new();
        return packages.SelectMany(p => advisories.Where(a => a.Matches(p)).Select(a => (p, a))).ToList();
    }

    public static RiskReportSummaryDto Summary(JObject scan)
    {
        var packages = Packages(scan);
        var hits = Hits(packages);
        var vulnerabilities = hits.Where(h => h.Advisory.Is("Vulnerability")).ToList();
        var legal = hits.Where(h => h.Advisory.Is("Legal")).ToList();
        var containers = Get(scan, "Containers");
        var containerHits = Hits(Items(Get(containers, "ContainerPackages")).Select(p => new Package((string?)Get(p, "Name") ?? "", (string?)Get(p, "Version") ?? "", false)))
            .Where(h => h.Advisory.Is("Vulnerability")).ToList();
        return new RiskReportSummaryDto
        {
            RiskSummary = new RiskSummaryDto
            {
                TotalPackages = packages.Count,
                DirectPackages = packages.Count(p => p.IsDirect),
                CriticalVulnerabilityCount = Count(vulnerabilities, "Critical"),
                HighVulnerabilityCount = Count(vulnerabilities, "High"),
                MediumVulnerabilityCount = Count(vulnerabilities, "Medium"),
                LowVulnerabilityCount = Count(vulnerabilities, "Low"),
                InfoVulnerabilityCount = Count(vulnerabilities, "Info"),
                TotalOutdatedPackages = Count(hits.Where(h => h.Advisory.Is("Outdated")), null, true),
                VulnerablePackages = Count(vulnerabilities, null, true),
                CriticalVulnerablePackages = Count(vulnerabilities, "Critical", true),
                HighVulnerablePackages = Count(vulnerabilities, "High", true),
                MediumVulnerablePackages = Count(vulnerabilities, "Medium", true),
                LowVulnerablePackages = Count(vulnerabilities, "Low", true),
                InfoVulnerablePackages = Count(vulnerabilities, "Info", true),
                TotalPackagesWithLegalRisk = Count(legal, null, true),
                LegalRisksCount = new LegalRisksCountDto
                {
                    CriticalCount = Count(legal, "Critical"), HighCount = Count(legal, "High"), MediumCount = Count(legal, "Medium"),
                    LowCount = Count(legal, "Low"), InfoCount = Count(legal, "Info")
                }
            },
            // Only a scan that sent container images gets a containers summary.
            ContainersRiskSummary = !Items(Get(containers, "ContainerImages")).Any() ? null : new ContainersRiskSummary
            {
                CriticalVulnerabilityCount = Count(containerHits, "Critical"),
                HighVulnerabilityCount = Count(containerHits, "High"),
                MediumVulnerabilityCount = Count(containerHits, "Medium"),
                LowVulnerabilityCount = Count(containerHits, "Low"),
                UnknownVulnerabilityCount = containerHits.Count(h => Rank(h.Advisory.Severity) < 1)
            }
        };
    }

    public static List<PolicyDto> EvaluatePolicies(JObject scan)
    {
        var hits = Hits(Packages(scan));
        var policies = Read<List<PolicyDto>>("policies.json") ?? new();
        foreach (var policy in policies)
        {
            foreach (var rule in policy.Rules)
                rule.IsViolated = hits.Any(h => h.Advisory.Is(rule.Kind ?? "Vulnerability") && (rule.MinSeverity == null || Rank(h.Advisory.Severity) >= Rank(rule.MinSeverity)));
            policy.IsViolated = policy.Rules.Any(r => r.IsViolated);
        }
        return policies;
    }

    private static int Rank(string? severity) => Array.FindIndex(Severities, s => s.Equals(severity, StringComparison.OrdinalIgnoreCase));

    private static int Count(IEnumerable<(Package Package, Advisory Advisory)> hits, string? severity, bool distinctPackages = false)
    {
        var matching = hits.Where(h => severity == null || string.Equals(h.Advisory.Severity, severity, StringComparison.OrdinalIgnoreCase));
        return distinctPackages ? matching.Select(h => h.Package).Distinct().Count() : matching.Count();
    }

    private static JToken? Get(JToken? token, string name) => (token as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);

    private static IEnumerable<JToken> Items(JToken? token) => token as JArray ?? new JArray();
}
