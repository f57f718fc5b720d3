/*
 * Logger provider that hands itself out for every category and records each entry's state as a
 * key/value dictionary under a lock. States that are not key/value pairs are dropped, and scopes,
 * levels and formatting are ignored.
 */
using Microsoft.Extensions.Logging;

namespace ScaResolver.Tests.Sandboxes;

/// <summary>Keeps the structured values (message, additional info, metric dimensions) of every log entry.</summary>
internal sealed class LogRecorder : ILoggerProvider, ILogger
{
    public List<IReadOnlyDictionary<string, object?>> Entries { get; } = new();

    public ILogger CreateLogger(string categoryName) => this;
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Dispose() { }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (state is IEnumerable<KeyValuePair<string, object?>> values)
            lock (Entries) Entries.Add(values.ToDictionary(v => v.Key, v => v.Value));
    }
}
