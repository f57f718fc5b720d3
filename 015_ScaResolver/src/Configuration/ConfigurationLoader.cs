using Peldera.Infra;
using ScaResolver.Exceptions;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace ScaResolver.Configuration;

/// <summary>
/// Reads the YAML configuration file. No file gives the defaults; a file that cannot be read as
/// the configuration gives the defaults with the reason in Errors.
/// </summary>
public class ConfigurationLoader
{
    private static readonly IDeserializer Deserializer = new DeserializerBuilder().Build();

    public IScaResolverConfiguration Load(string? path)
    {
        if (path.IsNullOrWhitespace())
            return new ScaResolverConfiguration();

        if (Path.GetExtension(path).EqualsIgnoreCase(".ini"))
            throw new ConfigurationNotSupportedException($"The configuration file {path} is in the ini format, which is no longer supported.");

        if (!File.Exists(path))
            throw new ArgumentException($"The configuration file {path} was not found (-h for help)");

        try
        {
            return Deserializer.Deserialize<ScaResolverConfiguration?>(File.ReadAllText(path)) ?? new ScaResolverConfiguration();
        }
        catch (YamlException ex)
        {
            return new ScaResolverConfiguration { Errors = $"{ex.Message} {ex.InnerException?.Message}".TrimEnd() };
        }
    }
}
