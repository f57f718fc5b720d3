/*
 * Wraps IFileSystem calls with logging. Reads log the failing path and rethrow. Deletion logs a
 * warning and lets the caller go on. A sibling check resolves a file name against another file's
 * folder.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Infrastructure.FileSystem;

public static class FileSystemExtensions
{
    /// <summary>
    /// For "/src/package.json" and "package-lock.json" it checks "/src/package-lock.json". When
    /// GetDirectoryName returns null, as for a root path, the empty fallback makes Combine yield
    /// only fileName, which is then resolved against the current directory.
    /// </summary>
    public static bool DoesFileExistInSameFolder(this IFileSystem fileSystem, string filePath, string fileName) =>
        fileSystem.File.Exists(fileSystem.Path.Combine(fileSystem.Path.GetDirectoryName(filePath) ?? string.Empty, fileName));

    /// <summary>
    /// A failure is logged and rethrown.
    /// </summary>
    public static string ReadFile(this IFileSystem fileSystem, string path, IExtendedLogger logger)
    {
        try
        {
            return fileSystem.File.ReadAllText(path);
        }
        catch (Exception e)
        {
            logger.Error($"Could not read file {path}", e);
            // A bare throw keeps the original stack trace, so callers see where the read failed.
            throw;
        }
    }

    /// <inheritdoc cref="ReadFile"/>
    public static async Task<string> ReadFileAsync(this IFileSystem fileSystem, string path, IExtendedLogger logger, CancellationToken cancellationToken)
    {
        try
        {
            return await fileSystem.File.ReadAllTextAsync(path, cancellationToken);
        }
        catch (Exception e)
        {
            logger.Error($"Could not read file {path}", e);
            throw;
        }
    }

    /// <summary>
    /// A failure is only logged, so this is safe in finally blocks.
    /// </summary>
    public static void DeleteFile(this IFileSystem fileSystem, string path, IExtendedLogger logger)
    {
        try
        {
            fileSystem.File.Delete(path);
        }
        catch (Exception e)
        {
            // Logged at Warning, not Error, because the exception is swallowed here and execution
            // continues.
            logger.Warning($"Could not delete file {path}", e);
        }
    }
}
