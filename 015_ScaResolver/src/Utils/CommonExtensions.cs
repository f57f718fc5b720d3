/*
 * Extension helpers that treat a null, default or empty value as unset so that a fallback takes
 * its place, and that turn text settings into checked values or log levels.
 */
using Microsoft.Extensions.Logging;

namespace ScaResolver.Utils;

public static class CommonExtensions
{
    public static IEnumerable<string>? Trim(this IEnumerable<string>? value)
    {
        return value?.Select(x => x.Trim());
    }

    /// <summary>
    /// A value equal to defaultValue also counts as unset. With defaultValue false, a false flag
    /// falls back to the replacement, so false never overrides a true replacement.
    /// </summary>
    public static T? Or<T>(this T? value, T? replacement, T? defaultValue = default) => 
        value is null || Equals(value, defaultValue) ? replacement : value;

    /// <summary>
    /// An empty sequence counts as unset, as a list flag that is not given parses to one.
    /// </summary>
    public static IEnumerable<T> OrIfEmpty<T>(this IEnumerable<T>? value, IEnumerable<T> replacement) =>
        value is null || !value.Any() ? replacement : value;

    public static string ThrowIfNull(this string? argument, string argumentName) =>
        argument ?? throw new ArgumentException($"\"{argumentName}\" is not configured (-h for help)");

    /// <summary>
    /// Matching ignores case, and any other name yields Information. For example, "trace" is not
    /// matched; only "verbose" maps to Trace.
    /// </summary>
    public static LogLevel ToLogLevel(this string logLevel) => logLevel.ToLower() switch
    {
        "debug" => LogLevel.Debug,
        "info" => LogLevel.Information,
        "warning" => LogLevel.Warning,
        "error" => LogLevel.Error,
        "verbose" => LogLevel.Trace,
        "fatal" => LogLevel.Critical,
        _ => LogLevel.Information
    };
}
