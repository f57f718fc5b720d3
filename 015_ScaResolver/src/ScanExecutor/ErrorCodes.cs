namespace ScaResolver.ScanExecutor;

/// <summary>
/// Each value is the process exit code Program uses for that failure.
/// </summary>
public enum ErrorCodes
{
    ParsingError = 5,
    InsufficientPermissions = 7,
    PackageManagerError = 9
}
