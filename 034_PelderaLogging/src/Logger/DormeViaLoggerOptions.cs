using Microsoft.Extensions.Logging;

namespace Peldera.Logging.Logger;

public class DormeViaLoggerOptions
{
    public LogLevel LogLevel { get; set; } = LogLevel.Information;

    /// <summary>
    /// When true no console provider is added; the log file is still written.
    /// </summary>
    public bool IsQuiet { get; set; }

    public string LogsDirectory { get; set; } = string.Empty;
}
