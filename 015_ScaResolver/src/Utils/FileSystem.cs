/*
 * Lists the files that match a pattern directly inside one directory, returning an empty sequence
 * when the directory does not exist.
 */
namespace ScaResolver.Utils;

public class FileSystem : IFileSystem
{
    public IEnumerable<string> EnumerateFiles(string path, string searchPattern)
    {
        if (Directory.Exists(path))
        {
            IEnumerable<string> paths = Directory.EnumerateFiles(path, searchPattern);
            return paths;
        }

        return [];
    }
}
