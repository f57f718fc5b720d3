/*
 * Throws argument exceptions when a value fails a check. The extension forms return the value, so
 * a check can sit inside an assignment.
 */
namespace Peldera.Infra;

/// <summary>
/// Argument guards; the parameter name comes first, then the value.
/// </summary>
public static class Ensure
{
    public static void NotNull(string name, object? value)
    {
        if (value is null)
        {
            throw new ArgumentNullException(name);
        }
    }

    public static void NotNullOrEmpty(string name, string? value)
    {
        NotNull(name, value);
        // Null already raised ArgumentNullException in NotNull, so only a non-null empty string
        // reaches this check.
        if (value!.Length == 0)
        {
            throw new ArgumentException("Value cannot be empty.", name);
        }
    }

    public static void NotNullOrEmpty<T>(string name, IEnumerable<T>? value)
    {
        NotNull(name, value);
        // Any reads at most one element, which may consume a sequence that can be read only once.
        if (!value!.Any())
        {
            throw new ArgumentException("Collection cannot be empty.", name);
        }
    }

    public static void NotNullOrWhitespace(string name, string? value)
    {
        NotNull(name, value);
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("Value cannot be empty or whitespace.", name);
        }
    }

    /// <summary>
    /// Throws with the given message and no parameter name.
    /// </summary>
    public static void That(string message, bool condition)
    {
        if (!condition)
        {
            throw new ArgumentException(message);
        }
    }

    public static T EnsureNotNull<T>(this T value, string name)
    {
        NotNull(name, value);
        return value;
    }

    public static string EnsureNotNullOrWhitespace(this string? value, string name)
    {
        NotNullOrWhitespace(name, value);
        return value!;
    }
}
