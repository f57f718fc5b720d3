/*
 * Extension methods on IExtendedLogger that give each package-manager event a fixed message format
 * and level: environment additions at info, command execution at debug, failures and incompatible
 * environments at warning. Callers pass plain strings, and the optional tool name goes as
 * structured data, not in the message text.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.PackageManagersDomain.Extensions;

/// <summary>
/// Uniform log lines for what the package managers do.
/// </summary>
public static class PackageManagerLoggerExtensions
{
    /// <summary>
    /// The explicit string conversion supplies the environment's name for the message.
    /// </summary>
    public static void ExecutionEnvironmentAdded(this IExtendedLogger logger, ExecutionEnvironment executionEnvironment) =>
        logger.Info($"Execution environment added: {(string)executionEnvironment}");

    public static void PackageManagerFailed(this IExtendedLogger logger, string packageManager, string className,
        string methodName, string message, Exception exception) =>
        logger.Warning($"{packageManager} failed in {className}.{methodName}: {message}", exception);

    public static void PackageManagerExecutingCommand(this IExtendedLogger logger, string packageManager, string command,
        string? tool = null) =>
        logger.Debug($"{packageManager}: executing '{command}'", new { Tool = tool });

    /// <summary>
    /// The null stands where an exception would go, so only the tool travels as extra data.
    /// </summary>
    public static void PackageManagerExecutingCommandFailed(this IExtendedLogger logger, string packageManager,
        string command, string? tool = null) =>
        logger.Warning($"{packageManager}: command '{command}' failed", null, new { Tool = tool });

    /// <summary>
    /// Takes the environment already as a string, unlike ExecutionEnvironmentAdded.
    /// </summary>
    public static void PackageManagerIncompatibleResolutionEnvironment(this IExtendedLogger logger,
        string executionEnvironment, string manifestFile) =>
        logger.Warning($"Execution environment {executionEnvironment} is not allowed here; {manifestFile} is not resolved");
}
