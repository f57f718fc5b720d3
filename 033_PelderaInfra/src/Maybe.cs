/*
 * Optional value held in a struct; reading Value when empty throws.
 */
namespace Peldera.Infra;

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

    /// <summary>
    /// A default struct has HasValue false, so None is simply default; Set(null) still counts as
    /// having a value.
    /// </summary>
    public static Maybe<T> None => default;

    public static Maybe<T> Set(T value) => new(value);

    public bool HasValue { get; }

    public T Value => HasValue ? _value! : throw new InvalidOperationException("Maybe has no value.");
}
