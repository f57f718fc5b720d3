using Microsoft.Extensions.Logging;
using Peldera.Logging.Abstractions.Interfaces;

namespace ScaResolver.Tests.Libraries;

/// <summary>Records every formatted message it is given.</summary>
internal sealed class TestLogger : IExtendedLogger
{
    public List<string> Messages { get; } = new();

    /// <summary>
    /// Scopes are ignored; only formatted messages are kept.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    /// <summary>
    /// Every level is enabled, so debug lines are recorded too.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        // Locked so concurrent log calls cannot corrupt the list; read Messages only after logging
        // has finished.
        lock (Messages) Messages.Add(formatter(state, exception));
    }

    /// <summary>
    /// additionalInfo is dropped, and the exception is passed on but is not part of the recorded
    /// text.
    /// </summary>
    public void Debug(string message, object? additionalInfo = null) => this.LogDebug(message);
    public void Info(string message, object? additionalInfo = null) => this.LogInformation(message);
    public void Warning(string message, Exception? exception = null, object? additionalInfo = null) => this.LogWarning(exception, message);
    public void Error(string message, Exception? exception = null, object? additionalInfo = null) => this.LogError(exception, message);
    public void Fatal(string message, Exception? exception = null, object? additionalInfo = null) => this.LogCritical(exception, message);
    public void LogGracefulShutdown(string methodName) => this.LogInformation(methodName);
}
