namespace Peldera.Infra;

public static class StringExtensions
{
    public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);

    public static bool IsNullOrWhitespace(this string? value) => string.IsNullOrWhiteSpace(value);

    public static bool EqualsIgnoreCase(this string? value, string? other) =>
        string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
}

public static class EnumerableExtensions
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source) => source is null || !source.Any();

    public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T>? source) => source ?? Enumerable.Empty<T>();

    public static IEnumerable<T> ToSingleItemArray<T>(this T item) => new[] { item };

    public static string ToDelimitedString<T>(this IEnumerable<T> source, string delimiter = ",") =>
        string.Join(delimiter, source);
}

public static class TaskExtensions
{
    public static void Await(this Task task) => task.GetAwaiter().GetResult();

    public static T Await<T>(this Task<T> task) => task.GetAwaiter().GetResult();

    public static Task<T> ToTask<T>(this T value) => Task.FromResult(value);
}

/// <summary>
/// An optional value.
/// </summary>
public readonly struct Maybe<T>
{
    private readonly T? _value;

    private Maybe(T value)
    {
        _value = value;
        HasValue = true;
    }

    public static Maybe<T> None => default;

    public static Maybe<T> Set(T value) => new(value);

    public bool HasValue { get; }

    public T Value => HasValue ? _value! : throw new InvalidOperationException("Maybe has no value.");
}
