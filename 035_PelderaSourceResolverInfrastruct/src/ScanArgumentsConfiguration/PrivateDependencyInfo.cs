/*
 * Name, version and type of a private dependency, handed into the project context. The
 * parameterless constructor leaves all three null. The properties are get-only, so values can come
 * only from the three-argument constructor.
 */
namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

/// <summary>
/// The package the scanned project itself is published as.
/// </summary>
public interface IPrivateDependencyInfo
{
    string PrivateDependencyName { get; }
    string PrivateDependencyVersion { get; }
    string PrivateDependencyType { get; }
}

public sealed class PrivateDependencyInfo : IPrivateDependencyInfo
{
    public PrivateDependencyInfo()
    {
    }

    public PrivateDependencyInfo(string privateDependencyName, string privateDependencyVersion, string privateDependencyType)
    {
        PrivateDependencyName = privateDependencyName;
        PrivateDependencyVersion = privateDependencyVersion;
        PrivateDependencyType = privateDependencyType;
    }

    public string PrivateDependencyName { get; }
    public string PrivateDependencyVersion { get; }
    public string PrivateDependencyType { get; }
}
