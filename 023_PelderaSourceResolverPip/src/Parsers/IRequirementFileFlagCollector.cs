namespace Peldera.SourceResolver.Pip.Parsers;

/// <summary>
/// Collects the option lines of a requirements file, so each requirement can be installed with the options above it.
/// </summary>
internal interface IRequirementFileFlagCollector
{
    string GetOptions();
    void UpdateIndexOptions(string line);
    void UpdateInstallOptions(string directoryName, string line);
    void UpdateGeneralOptions(string line);
}
