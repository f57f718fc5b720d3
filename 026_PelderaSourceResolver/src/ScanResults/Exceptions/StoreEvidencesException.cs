/*
 * Internal scan exception with a fixed message about failing to store evidences, wrapping the
 * exception that caused it.
 */
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.ScanResults.Exceptions;

internal sealed class StoreEvidencesException : ScanException
{
    public StoreEvidencesException(Exception innerException) : base("Error: Failed to store evidences", innerException)
    {
    }
}
