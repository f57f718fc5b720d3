/*
 * Lets an item supply the relative path it is stored under.
 */
namespace Peldera.Collectors.Storage.Abstractions;

public interface IStorableItem
{
    string GetStorageRelativePath();
}
