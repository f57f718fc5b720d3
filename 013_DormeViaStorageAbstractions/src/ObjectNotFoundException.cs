/*
 * Storage exception with a fixed message, signalling that a requested object was not found.
 */
namespace DormeVia.Storage.Abstractions;

public class ObjectNotFoundException : StorageException
{
    public ObjectNotFoundException() : base("Object was not found.")
    {
    }
}
