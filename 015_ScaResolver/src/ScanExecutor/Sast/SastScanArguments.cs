/*
 * The SAST connection, project and result-path values that ISastService.ScanSastScanAsync takes;
 * the names match ISastConfiguration, without its three minute settings.
 */
namespace ScaResolver.ScanExecutor.Sast;

public class SastScanArguments
{
    public string? SastServer { get; set; }
    public string? SastUserName { get; set; }
    public string? SastPassword { get; set; }
    public string? SastProjectId { get; set; }
    public string? SastProjectName { get; set; }
    public string? SastResultPath { get; set; }
}
