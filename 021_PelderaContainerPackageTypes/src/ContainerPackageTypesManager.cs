namespace Peldera.ContainerPackageTypes;

/// <summary>
/// Entry point that turns a raw Syft type string into a category without throwing for unknown
/// strings.
/// </summary>
public static class ContainerPackageTypesManager
{
    /// <summary>
    /// Returns null when the input is null or not a key in SyftTypeMap, so callers can tell "not
    /// recognised" apart from the Unsupported category. Recognised types that have no category
    /// still come back as Unsupported, for example "UnknownPackage".
    /// </summary>
    public static PackageManagerType? ConvertToPackageManagerType(
        string? rawSyftPackageType)
    {
        if (rawSyftPackageType is null)
        {
            return null;
        }
        // This check must run first because the indexer below throws KeyNotFoundException for a
        // missing key.
        if (!PackageTypeDictionaries.SyftTypeMap.ContainsKey(
                rawSyftPackageType
            ))
        {
            return null;
        }

        return PackageTypeDictionaries.ResolveSyftPackageType(
            PackageTypeDictionaries.SyftTypeMap[rawSyftPackageType]
        );
    }
}
