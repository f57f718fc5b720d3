namespace ScaResolver.ScanExecutor.Sast;

public interface ISastService
{
    /// <summary>
    /// The SAST project's latest results, or null when no SAST server is configured or it has none.
    /// </summary>
    Task<string?> ScanSastScanAsync(SastScanArguments arguments, string sourcePath, Guid? scaProjectId = null);

    Task ToggleExploitablePath(Guid scaProjectId, bool enabled);
}
