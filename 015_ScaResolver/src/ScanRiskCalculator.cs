using ScaAppClient.ServiceClients.BffClient.RiskReport;

namespace ScaResolver;

public static class ScanRiskCalculator
{
    /// <summary>
    /// True when the report counts a vulnerability of the threshold's severity or higher. No
    /// threshold or no risk summary is never exceeded.
    /// </summary>
    public static bool IsThresholdExceeded(RiskReportSummaryDto? riskReportSummary, Severity? threshold)
    {
        var summary = riskReportSummary?.RiskSummary;
        if (summary is null || threshold is null)
            return false;

        int[] countsBySeverity = [summary.InfoVulnerabilityCount, summary.LowVulnerabilityCount,
            summary.MediumVulnerabilityCount, summary.HighVulnerabilityCount, summary.CriticalVulnerabilityCount];
        return countsBySeverity.Skip((int)threshold.Value).Any(count => count > 0);
    }
}
