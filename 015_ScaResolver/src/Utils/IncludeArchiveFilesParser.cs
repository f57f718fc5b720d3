/*
 * Turns user-given archive extensions into a distinct, lowercase list without leading dots,
 * dropping blank entries and entries that contain glob characters.
 */
namespace ScaResolver.Utils;

public static class IncludeArchiveFilesParser
{
    private static readonly char[] WildcardCharacters = ['*', '?', '!', '[', ']'];

    public static ICollection<string> Parse(ICollection<string>? entries)
    {
        if (entries is null || entries.Count is 0)
        {
            return [];
        }

        var normalized = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var entry in entries)
        {
            var value = (entry ?? string.Empty).Trim();
            // Example: " ..Zip " is trimmed to "..Zip", all leading dots are stripped to give
            // "Zip", and it is stored as "zip"; a later "ZIP" is then a duplicate in the
            // case-insensitive set.
            if (value.StartsWith('.'))
            {
                value = value.TrimStart('.');
            }

            if (!IsValidExtension(value))
            {
                continue;
            }

            normalized.Add(value.ToLowerInvariant());
        }

        return normalized.ToList();
    }

    private static bool IsValidExtension(string entry)
    {
        return !string.IsNullOrWhiteSpace(entry) && entry.IndexOfAny(WildcardCharacters) < 0;
    }
}
