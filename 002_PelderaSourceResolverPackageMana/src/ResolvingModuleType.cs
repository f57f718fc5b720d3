using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.PackageManagersDomain;

/// <summary>
/// The package manager, or the kind of configuration, a result or file belongs to; its name is
/// the purl type and the delta-scan group key.
/// </summary>
public enum ResolvingModuleType
{
    Unknown,
    Local,
    User,
    Npm,
    LanguageScript,
    Pub,
    CocoaPods,
    Gradle,
    ProductionModule
}

public static class ResolvingModuleTypeExtensions
{
    public static ResolvingModuleType DependencyTypeToResolvingModuleType(this DependencyType type)
    {
        return type switch
        {
            DependencyType.CocoaPods => ResolvingModuleType.CocoaPods,
            DependencyType.Gradle => ResolvingModuleType.Gradle,
            DependencyType.Npm => ResolvingModuleType.Npm,
            DependencyType.Pip => ResolvingModuleType.LanguageScript,
            DependencyType.Pub => ResolvingModuleType.Pub,
            _ => ResolvingModuleType.Unknown
        };
    }
}
