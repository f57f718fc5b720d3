/*
 * Formats log entries as text lines under the formatter name "dormevia-console", the name by which
 * console logger options select it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging.Console;
using Microsoft.Extensions.Options;

namespace Peldera.Logging.Formatters;

/// <summary>
/// Writes one plain text line per entry: UTC timestamp, level, message, then the exception if any.
/// </summary>
public class DormeViaConsoleFormatter : ConsoleFormatter
{
    private readonly DormeViaFormatterOptions _options;

    public DormeViaConsoleFormatter(IOptions<DormeViaFormatterOptions> options) : base("dormevia-console")
    {
        _options = options.Value;
    }

    public override void Write<TState>(in LogEntry<TState> logEntry, IExternalScopeProvider? scopeProvider, TextWriter textWriter)
    {
        var message = logEntry.Formatter(logEntry.State, logEntry.Exception);
        // The prefix test is ordinal and case-sensitive, and a dropped entry writes nothing at
        // all.
        if (!_options.WriteMetrics && message.StartsWith("[METRIC]", StringComparison.Ordinal))
        {
            return;
        }

        // The time is taken when the entry is formatted, to the millisecond. The level is the enum
        // name, such as Warning.
        textWriter.Write($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} [{logEntry.LogLevel}] {message}");
        if (logEntry.Exception is not null)
        {
            textWriter.Write(Environment.NewLine);
            textWriter.Write(logEntry.Exception.ToString());
        }

        textWriter.WriteLine();
    }
}
