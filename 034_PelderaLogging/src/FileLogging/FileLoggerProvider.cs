/*
 * Logs every category to a single file. Each FileLogger hands its entry to the provider, which
 * formats it into a string with the console formatter and appends that string to the shared writer
 * under a lock. The file is opened at construction with AutoFlush, so each entry reaches the file
 * as it is written.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging.Console;
using Microsoft.Extensions.Options;

namespace Peldera.Logging.FileLogging;

/// <summary>
/// Writes every entry, formatted by the given console formatter, to one file. The folder is created
/// if missing. Options are read once, at construction.
/// </summary>
public sealed class FileLoggerProvider : ILoggerProvider
{
    private readonly ConsoleFormatter _formatter;
    private readonly StreamWriter _writer;
    private readonly object _lock = new();

    public FileLoggerProvider(IOptionsMonitor<FileLoggerOptions> options, ConsoleFormatter formatter)
    {
        _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));

        var fileOptions = options.CurrentValue;
        // A relative path is resolved against the current directory.
        var directory = Path.GetDirectoryName(Path.GetFullPath(fileOptions.Path));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        _writer = new StreamWriter(fileOptions.Path, fileOptions.Append) { AutoFlush = true };
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    public void Dispose()
    {
        lock (_lock)
        {
            _writer.Dispose();
        }
    }

    private void Write<TState>(in LogEntry<TState> logEntry)
    {
        using var text = new StringWriter();
        // No scope provider is passed, so scopes never appear in the file. Formatting runs outside
        // the lock, so only the write itself is serialized.
        _formatter.Write(logEntry, null, text);
        // A formatter may write nothing, as these formatters do for a filtered metric; the file is
        // then left untouched.
        if (text.GetStringBuilder().Length == 0)
        {
            return;
        }

        lock (_lock)
        {
            _writer.Write(text.ToString());
        }
    }

    private sealed class FileLogger : ILogger
    {
        private readonly FileLoggerProvider _provider;
        private readonly string _category;

        public FileLogger(FileLoggerProvider provider, string category)
        {
            _provider = provider;
            _category = category;
        }

        /// <summary>
        /// Only LogLevel.None is refused; level filtering is left to the logging framework's rules.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            _provider.Write(new LogEntry<TState>(logLevel, _category, eventId, state, exception, formatter));
        }
    }
}
