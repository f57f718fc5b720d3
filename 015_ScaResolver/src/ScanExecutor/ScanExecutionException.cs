/*
 * A scan failure carrying the ErrorCodes value that becomes the process exit code.
 */
namespace ScaResolver.ScanExecutor;

public class ScanExecutionException(string message, ErrorCodes errorCode, Exception? innerException = null)
    : Exception(message, innerException)
{
    public ErrorCodes ErrorCode { get; } = errorCode;
}
