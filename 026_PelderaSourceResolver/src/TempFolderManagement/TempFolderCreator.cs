/*
 * Creates the per-scan folder for temporary files by trying up to three base locations in turn:
 * the system temp path, the user profile, then the project path. Each candidate becomes
 * base/.sca-resolver/scanId, is recorded, and is created on disk. The first success is wrapped in
 * a DisposableFolder. If every attempt fails, a TempFolderCreationException lists the paths tried.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Interfaces.TempFolderManagement;

namespace Peldera.SourceResolver.TempFolderManagement;

public sealed class TempFolderCreator : ITempFolderCreator
{
    private const string DirectoryName = ".sca-resolver";
    private const int MaximumNumberOfAttempts = 3;

    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public TempFolderCreator(IOperatingSystemProvider operatingSystemProvider, IFileSystem fileSystem, IExtendedLogger logger)
    {
        _operatingSystemProvider = operatingSystemProvider;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public DisposableFolder CreateFolderForTemporaryFiles(IScanArguments scanArguments, string projectPath)
    {
        var scanId = scanArguments.ScanId.ToString();
        // Indexed by attempt number; an attempt skipped because its base folder was null or empty
        // leaves its slot null.
        var triedDirectories = new string[MaximumNumberOfAttempts];
        for (int attempt = 0; attempt < MaximumNumberOfAttempts; attempt++)
        {
            if (GetTempFolder(triedDirectories, scanId, projectPath, attempt))
            {
                return CreateDisposableFolder(triedDirectories[attempt]);
            }
        }

        throw new TempFolderCreationException(triedDirectories);
    }

    private DisposableFolder CreateDisposableFolder(string temporaryFilesPath) =>
        new(temporaryFilesPath, _logger, _operatingSystemProvider, _fileSystem);

    private bool GetTempFolder(IList<string> triedDirectories, string scanId, string projectPath, int attempt)
    {
        // Attempt 0 uses the temp path, 1 the user profile, and 2 (or any higher value) the
        // project path.
        var systemFolder = attempt switch
        {
            0 => _fileSystem.Path.GetTempPath(),
            1 => GetUserDirectory(),
            _ => projectPath
        };

        if (string.IsNullOrEmpty(systemFolder))
        {
            return false;
        }

        var parentFolder = _fileSystem.Path.Combine(systemFolder, DirectoryName);
        var path = _fileSystem.Path.Combine(parentFolder, scanId);
        triedDirectories[attempt] = path;

        return TryToCreateScanTemporaryDirectory(path);
    }

    /// <summary>
    /// Any exception from resolving the profile folder is logged at info level and turned into
    /// null, which GetTempFolder treats as a skipped attempt.
    /// </summary>
    private string GetUserDirectory()
    {
        try
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }
        catch (Exception e)
        {
            _logger.Info("User directory not found.", e);
            return null;
        }
    }

    /// <summary>
    /// Any exception, such as a permission or path error, becomes false so the caller moves on to
    /// the next base location; as with Directory.CreateDirectory, an existing folder is not an
    /// error.
    /// </summary>
    private bool TryToCreateScanTemporaryDirectory(string path)
    {
        try
        {
            _fileSystem.Directory.CreateDirectory(path);
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }
}
