using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

/// <summary>
/// A private dependency's type is one of the package managers the resolver handles.
/// </summary>
public static class PrivateDependencyType
{
    private static readonly string[] Types = Enum.GetNames<DependencyType>()
        .Except([nameof(DependencyType.Unknown), nameof(DependencyType.Manifest)]).ToArray();

    public static void Validate(string? type)
    {
        if (!type.IsNullOrEmpty() && !Types.Contains(type, StringComparer.OrdinalIgnoreCase))
            throw new ArgumentException($"Private dependency type \"{type}\" is not valid, use one of: {Types.ToDelimitedString(", ")} (-h for help)");
    }
}
