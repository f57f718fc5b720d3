/*
 * Null-tolerant sequence helpers. ToDelimitedString joins items with commas by default, so 1, 2, 3
 * becomes "1,2,3".
 */
namespace Peldera.Infra;

public static class EnumerableExtensions
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source) => source is null || !source.Any();

    public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T>? source) => source ?? Enumerable.Empty<T>();

    public static IEnumerable<T> ToSingleItemArray<T>(this T item) => new[] { item };

    public static string ToDelimitedString<T>(this IEnumerable<T> source, string delimiter = ",") =>
        string.Join(delimiter, source);
}
