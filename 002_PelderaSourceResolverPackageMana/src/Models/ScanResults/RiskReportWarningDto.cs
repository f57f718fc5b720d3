namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

// What the scan-results service is sent as a scan's evidences.

public sealed class RiskReportWarningDto
{
    public string AffectedFile { get; set; }
    public string WarningCode { get; set; }
}
