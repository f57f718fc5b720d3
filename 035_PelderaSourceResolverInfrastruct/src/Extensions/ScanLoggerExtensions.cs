/*
 * Formats each scan-step message as "Started", "Finished" or "Failed" followed by the step
 * description, and passes it to the logger at Info or Error level.
 */
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Infrastructure.Extensions;

/// <summary>
/// Uniform log lines for the start, end and failure of a scan step.
/// </summary>
public static class ScanLoggerExtensions
{
    public static void StartMessage(this IExtendedLogger logger, string lineDescription, string? projectPath = null) =>
        logger.Info(projectPath == null ? $"Started {lineDescription}" : $"Started {lineDescription}: {projectPath}");

    /// <summary>
    /// With null details the text ends in a space, which TrimEnd removes: "Finished parse", not
    /// "Finished parse ". additionalInfo reaches the logger unchanged.
    /// </summary>
    public static void FinishMessage(this IExtendedLogger logger, string lineDescription, string? methodName = null,
        string? details = null, object? additionalInfo = null) =>
        logger.Info($"Finished {lineDescription} {details}".TrimEnd(), additionalInfo);

    public static void FailMessage(this IExtendedLogger logger, string lineDescription, Exception exception) =>
        logger.Error($"Failed {lineDescription}", exception);
}
