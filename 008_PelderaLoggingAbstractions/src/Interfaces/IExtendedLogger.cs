using Microsoft.Extensions.Logging;

namespace Peldera.Logging.Abstractions.Interfaces;

/// <summary>
/// Represents an extended logger that provides methods for logging messages at different severity levels.
/// </summary>
public interface IExtendedLogger : ILogger
{
    /// <summary>
    /// Logs a debug-level message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="additionalInfo">Optional. Additional information or context for the log.</param>
    void Debug(string message, object? additionalInfo = null);

    /// <summary>
    /// Logs an informational message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="additionalInfo">Optional. Additional information or context for the log.</param>
    void Info(string message, object? additionalInfo = null);

    /// <summary>
    /// Logs a warning message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="exception">Optional. Exception associated with the warning.</param>
    /// <param name="additionalInfo">Optional. Additional information or context for the log.</param>
    void Warning(string message, Exception? exception = null, object? additionalInfo = null);

    /// <summary>
    /// Logs an error message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="exception">Optional. Exception associated with the error.</param>
    /// <param name="additionalInfo">Optional. Additional information or context for the log.</param>
    void Error(string message, Exception? exception = null, object? additionalInfo = null);

    /// <summary>
    /// Logs a fatal error message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="exception">Optional. Exception associated with the fatal error.</param>
    /// <param name="additionalInfo">Optional. Additional information or context for the log.</param>
    void Fatal(string message, Exception? exception = null, object? additionalInfo = null);

    /// <summary>
    /// Logs a graceful shutdown message for a specified method.
    /// </summary>
    /// <param name="methodName">The name of method where the graceful shutdown occurred.</param>
    void LogGracefulShutdown(string methodName);
}
