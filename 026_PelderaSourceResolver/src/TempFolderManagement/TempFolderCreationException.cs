/*
 * Exception raised when no temporary folder could be created. It keeps the candidate paths and
 * logs them joined with ", ", where the null entry of a skipped attempt shows as an empty item.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.TempFolderManagement;

[ExcludeFromCodeCoverage]
public sealed class TempFolderCreationException : Exception
{
    private const string LogMessage = "Failed to create directory to write temporary files.";
    private readonly string[] _triedDirectories;
    public TempFolderCreationException(string[] triedDirectories) : base(LogMessage) => _triedDirectories = triedDirectories;
    public void LogError(IExtendedLogger logger) => logger.Error(LogMessage, this, new { triedDirectories = string.Join(", ", _triedDirectories) });
}
