namespace Peldera.SourceResolver.Pip.Parsers;

internal interface IPipRequirementsParser
{
    /// <summary>
    /// The normalized names of the packages that requirement lines name.
    /// </summary>
    IEnumerable<string> ParsePackagesNames(string[] lines);
}
