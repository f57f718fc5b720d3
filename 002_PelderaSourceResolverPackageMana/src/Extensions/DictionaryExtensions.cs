namespace Peldera.SourceResolver.PackageManagersDomain.Extensions;

public static class DictionaryExtensions
{
    /// <summary>
    /// Adds every entry of items; a key already present throws, as Add does.
    /// </summary>
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> items)
    {
        foreach (var (key, value) in items)
        {
            dictionary.Add(key, value);
        }
    }
}
