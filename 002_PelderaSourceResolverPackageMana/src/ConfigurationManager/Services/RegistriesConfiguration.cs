namespace Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Services;

/// <summary>
/// The package registries configuration the package managers resolve against; nothing reads it yet.
/// </summary>
public interface IRegistriesConfiguration
{
}

public sealed class RegistriesConfiguration : IRegistriesConfiguration
{
}
