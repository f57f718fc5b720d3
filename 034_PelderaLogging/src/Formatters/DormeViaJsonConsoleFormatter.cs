/*
 * Formats log entries as single JSON lines under the formatter name "dormevia-json"; scopes are
 * ignored.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging.Console;
using Microsoft.Extensions.Options;

namespace Peldera.Logging.Formatters;

/// <summary>
/// Writes one JSON object per line with timestamp, level, category, message and exception; a metric
/// line also carries the metric's Name, Value, Type and Dimensions.
/// </summary>
public class DormeViaJsonConsoleFormatter : ConsoleFormatter
{
    private readonly DormeViaFormatterOptions _options;

    public DormeViaJsonConsoleFormatter(IOptions<DormeViaFormatterOptions> options) : base("dormevia-json")
    {
        _options = options.Value;
    }

    public override void Write<TState>(in LogEntry<TState> logEntry, IExternalScopeProvider? scopeProvider, TextWriter textWriter)
    {
        var message = logEntry.Formatter(logEntry.State, logEntry.Exception);
        var isMetric = message.StartsWith("[METRIC]", StringComparison.Ordinal);
        if (!_options.WriteMetrics && isMetric)
        {
            return;
        }

        // The timestamp uses the round-trip "O" format. An entry without an exception gets
        // exception as JSON null.
        var fields = new Dictionary<string, object?>
        {
            ["timestamp"] = DateTime.UtcNow.ToString("O"),
            ["level"] = logEntry.LogLevel.ToString(),
            ["category"] = logEntry.Category,
            ["message"] = message,
            ["exception"] = logEntry.Exception?.ToString()
        };
        // The template key is skipped, and TryAdd keeps the built-in fields, so a state value
        // named message cannot replace the message. Non-metric entries carry no state values.
        if (isMetric && logEntry.State is IEnumerable<KeyValuePair<string, object?>> values)
        {
            foreach (var (key, value) in values.Where(v => v.Key != "{OriginalFormat}"))
            {
                fields.TryAdd(key, value);
            }
        }

        var line = JsonSerializer.Serialize(fields);
        textWriter.WriteLine(line);
    }
}
