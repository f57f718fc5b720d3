namespace Peldera.SourceResolver.Infrastructure;

/// <summary>
/// Base of the failures of a scan step, keeping the underlying cause as the inner exception.
/// </summary>
public class ScanException : Exception
{
    public ScanException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
