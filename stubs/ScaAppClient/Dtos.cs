// Stand-in for the cloud risk service client's DTOs: the fields the scan tool reads.
namespace ScaAppClient.Dtos
{
    public class ContainersRiskSummary
    {
        public int CriticalVulnerabilityCount { get; set; }
        public int HighVulnerabilityCount { get; set; }
        public int MediumVulnerabilityCount { get; set; }
        public int LowVulnerabilityCount { get; set; }
        public int UnknownVulnerabilityCount { get; set; }
    }
}

namespace ScaAppClient.ServiceClients.AccessControl
{
    public class AccessControlCredentials
    {
        public AccessControlCredentials(string ssoProviderName, string account) => (SsoProviderName, Account) = (ssoProviderName, account);

        public AccessControlCredentials(string username, string password, string account) => (Username, Password, Account) = (username, password, account);

        public string? Username { get; }
        public string? Password { get; }
        public string? Account { get; }
        public string? SsoProviderName { get; }
    }
}

namespace ScaAppClient.ServiceClients.PolicyManagement.DTO
{
    // Also the shape of the stand-in's policies.json; Kind and MinSeverity say what a rule looks for.
    public class PolicyDto
    {
        public string Name { get; set; } = "";
        public bool IsViolated { get; set; }
        public PolicyActionsDto? Actions { get; set; }
        public List<PolicyRuleDto> Rules { get; set; } = new();
    }

    public class PolicyActionsDto
    {
        public bool BreakBuild { get; set; }
    }

    public class PolicyRuleDto
    {
        public string Name { get; set; } = "";
        public bool IsViolated { get; set; }
        public string? Kind { get; set; }
        public string? MinSeverity { get; set; }
    }
}

namespace ScaAppClient.ServiceClients.RiskReport.DTO
{
    public class RiskReportWarningDto
    {
        public string WarningCode { get; set; } = "";
        public List<string> AffectedFiles { get; set; } = new();
    }
}

namespace ScaAppClient.ServiceClients.BffClient.RiskReport
{
    public class RiskReportSummaryDto
    {
        public RiskSummaryDto? RiskSummary { get; set; }
        public Dtos.ContainersRiskSummary? ContainersRiskSummary { get; set; }
    }

    public class RiskSummaryDto
    {
        public int TotalPackages { get; set; }
        public int DirectPackages { get; set; }
        public int CriticalVulnerabilityCount { get; set; }
        public int HighVulnerabilityCount { get; set; }
        public int MediumVulnerabilityCount { get; set; }
        public int LowVulnerabilityCount { get; set; }
        public int InfoVulnerabilityCount { get; set; }
        public int TotalOutdatedPackages { get; set; }
        public int VulnerablePackages { get; set; }
        public int CriticalVulnerablePackages { get; set; }
        public int HighVulnerablePackages { get; set; }
        public int MediumVulnerablePackages { get; set; }
        public int LowVulnerablePackages { get; set; }
        public int InfoVulnerablePackages { get; set; }
        public int TotalPackagesWithLegalRisk { get; set; }
        public LegalRisksCountDto? LegalRisksCount { get; set; }
    }

    public class LegalRisksCountDto
    {
        public int CriticalCount { get; set; }
        public int HighCount { get; set; }
        public int MediumCount { get; set; }
        public int LowCount { get; set; }
        public int InfoCount { get; set; }
    }
}
