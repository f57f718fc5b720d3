/*
 * Storage exception with a fixed message, signalling that an object already exists.
 */
namespace DormeVia.Storage.Abstractions;

public class DuplicatedObjectException : StorageException
{
    public DuplicatedObjectException() : base("Object already exists")
    {
    }
}
