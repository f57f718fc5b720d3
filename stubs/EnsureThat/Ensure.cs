// Stand-in for the Ensure.That package (not served by any registry here):
// only the argument checks DormeVia.FileHashing calls, doing the real checks.
namespace EnsureThat;

public static class Ensure
{
    public static EnsureAny Any { get; } = new();

    public static Param<T> That<T>(T value, string? paramName = null) => new(value, paramName);
}

public sealed class EnsureAny
{
    public T IsNotNull<T>(T value, string? paramName = null)
    {
        if (value is null)
        {
            throw new ArgumentNullException(paramName);
        }

        return value;
    }
}

public readonly record struct Param<T>(T Value, string? Name);

public static class ParamExtensions
{
    public static Param<T> IsNotNull<T>(this in Param<T> param)
    {
        Ensure.Any.IsNotNull(param.Value, param.Name);
        return param;
    }

    public static Param<string> IsNotNullOrWhiteSpace(this in Param<string> param)
    {
        Ensure.Any.IsNotNull(param.Value, param.Name);
        if (string.IsNullOrWhiteSpace(param.Value))
        {
            throw new ArgumentException("Value can not be empty or whitespace.", param.Name);
        }

        return param;
    }
}
