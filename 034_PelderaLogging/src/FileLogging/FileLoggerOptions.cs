namespace Peldera.Logging.FileLogging;

public class FileLoggerOptions
{
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// When false an existing file is overwritten.
    /// </summary>
    public bool Append { get; set; }

    public string? FormatterName { get; set; }
}
