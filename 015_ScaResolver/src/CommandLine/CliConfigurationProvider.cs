using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.Configuration;
using ScaResolver.Exceptions;
using ScaResolver.Verbs.Offline;
using ScaResolver.Verbs.Online;
using ScaResolver.Verbs.Upload;
using ScaResolver.Versioning;

namespace ScaResolver.CommandLine;

/// <summary>
/// Builds the run's configuration from the command line and the configuration file it names.
/// IsConfigurationValid and IsConfigurationSupported describe that file once
/// GenerateExecutionOptions has run.
/// </summary>
public class CliConfigurationProvider
{
    private readonly ConfigurationLoader _configurationLoader;
    private readonly CommandLineArgumentsProcessor _commandLineArgumentsProcessor;
    private readonly IScaResolverVersionInfoProvider _versionInfoProvider;

    public CliConfigurationProvider(ConfigurationLoader configurationLoader,
        CommandLineArgumentsProcessor commandLineArgumentsProcessor, IScaResolverVersionInfoProvider versionInfoProvider)
    {
        _configurationLoader = configurationLoader;
        _commandLineArgumentsProcessor = commandLineArgumentsProcessor;
        _versionInfoProvider = versionInfoProvider;
    }

    public bool IsConfigurationValid { get; private set; } = true;

    public bool IsConfigurationSupported { get; private set; } = true;

    /// <summary>
    /// Throws OperationCanceledException after help or version output and ArgumentException for
    /// bad or missing arguments. A null helpWriter writes the help to the console.
    /// </summary>
    public ScaResolverConfiguration GenerateExecutionOptions(string[] args, TextWriter? helpWriter)
    {
        var flags = _commandLineArgumentsProcessor.Process(args, _versionInfoProvider.GetScaResolverVersion().Version, helpWriter);
        var configurationFile = LoadConfigurationFile(((ICommonConfigurationFlags)flags).ConfigPath);
        IsConfigurationValid = configurationFile.Errors is null;

        return flags switch
        {
            OfflineConfigurationFlags offline => offline.HandleConfigurationFlags(configurationFile),
            UploadConfigurationFlags upload => upload.HandleConfigurationFlags(configurationFile),
            _ => ((OnlineConfigurationFlags)flags).HandleConfigurationFlags(configurationFile)
        };
    }

    private IScaResolverConfiguration LoadConfigurationFile(string? path)
    {
        try
        {
            return _configurationLoader.Load(path);
        }
        catch (ConfigurationNotSupportedException)
        {
            IsConfigurationSupported = false;
            return new ScaResolverConfiguration();
        }
    }
}
