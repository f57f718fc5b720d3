/*
 * Offers level methods from Debug to Fatal over an ILogger, and passes the ILogger members
 * straight through. Each level method ends in Write, which logs a fixed template. Providers
 * therefore see the text under a Message property and the extra object under AdditionalInfo.
 */
using Microsoft.Extensions.Logging;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.Logging.Logger;

/// <summary>
/// Writes through an inner <see cref="ILogger"/>. The message is passed as a template argument, so
/// braces in it are never read as placeholders; additional info is rendered with its ToString().
/// </summary>
public class ExtendedLogger : IExtendedLogger
{
    private readonly ILogger _logger;

    public ExtendedLogger(ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Debug(string message, object? additionalInfo = null)
        => Write(LogLevel.Debug, message, null, additionalInfo);

    public void Info(string message, object? additionalInfo = null)
        => Write(LogLevel.Information, message, null, additionalInfo);

    public void Warning(string message, Exception? exception = null, object? additionalInfo = null)
        => Write(LogLevel.Warning, message, exception, additionalInfo);

    public void Error(string message, Exception? exception = null, object? additionalInfo = null)
        => Write(LogLevel.Error, message, exception, additionalInfo);

    /// <summary>
    /// Fatal maps to LogLevel.Critical.
    /// </summary>
    public void Fatal(string message, Exception? exception = null, object? additionalInfo = null)
        => Write(LogLevel.Critical, message, exception, additionalInfo);

    /// <summary>
    /// Logged at Information, with the method name as the MethodName property.
    /// </summary>
    public void LogGracefulShutdown(string methodName)
        => _logger.LogInformation("Graceful shutdown in {MethodName}", methodName);

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        => _logger.Log(logLevel, eventId, state, exception, formatter);

    public bool IsEnabled(LogLevel logLevel) => _logger.IsEnabled(logLevel);

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => _logger.BeginScope(state);

    private void Write(LogLevel level, string message, Exception? exception, object? additionalInfo)
    {
        // Without extra info the shorter template is used, so no AdditionalInfo property or
        // trailing text appears.
        if (additionalInfo is null)
        {
            _logger.Log(level, exception, "{Message}", message);
        }
        else
        {
            _logger.Log(level, exception, "{Message} {AdditionalInfo}", message, additionalInfo);
        }
    }
}
