/*
 * Base exception for storage errors, which can wrap the exception that caused the failure.
 */
namespace DormeVia.Storage.Abstractions;

public class StorageException : Exception
{
    public StorageException(string message) : base(message) { }
    public StorageException(string message, Exception innerException) : base(message, innerException) { }
}
