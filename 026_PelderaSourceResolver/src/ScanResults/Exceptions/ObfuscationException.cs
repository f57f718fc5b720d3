/*
 * Scan exception that carries a caller-supplied message and wraps the exception that caused the
 * failure.
 */
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.ScanResults.Exceptions;

public sealed class ObfuscationException : ScanException
{
    public ObfuscationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
