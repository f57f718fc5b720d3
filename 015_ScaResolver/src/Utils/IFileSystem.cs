/*
 * Lists the files under a path that match a search pattern.
 */
namespace ScaResolver.Utils;

public interface IFileSystem
{
    IEnumerable<string> EnumerateFiles(string path, string searchPattern);
}
