using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;

namespace Peldera.SourceResolver.Infrastructure.Utils;

/// <summary>
/// A folder that is deleted with everything in it on dispose; a failure is only logged.
/// </summary>
public sealed class DisposableFolder : IDisposable
{
    private readonly IExtendedLogger _logger;
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IFileSystem _fileSystem;

    public DisposableFolder(string path, IExtendedLogger logger, IOperatingSystemProvider operatingSystemProvider, IFileSystem fileSystem)
    {
        Path = path;
        _logger = logger;
        _operatingSystemProvider = operatingSystemProvider;
        _fileSystem = fileSystem;
    }

    public string Path { get; }

    public void Dispose()
    {
        try
        {
            if (!_fileSystem.Directory.Exists(Path))
            {
                return;
            }

            // Windows refuses to delete read-only files, which virtual environments and git
            // checkouts contain.
            if (_operatingSystemProvider.IsWindows)
            {
                foreach (var file in _fileSystem.Directory.EnumerateFiles(Path, "*", SearchOption.AllDirectories))
                {
                    _fileSystem.File.SetAttributes(file, FileAttributes.Normal);
                }
            }

            _fileSystem.Directory.Delete(Path, true);
        }
        catch (Exception e)
        {
            _logger.Warning($"Could not delete folder {Path}", e);
        }
    }
}
