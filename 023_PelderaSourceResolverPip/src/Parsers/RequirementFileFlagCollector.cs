using System.IO.Abstractions;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Pip.Parsers;

internal sealed class RequirementFileFlagCollector : IRequirementFileFlagCollector
{
    private const string ExtraIndexOption = "--extra-index-url";
    private static readonly Regex ConstraintOption = new(@"^(-c|--constraint)[\s=]*", RegexOptions.Compiled);

    private readonly List<string> _indexOptions = new();
    private readonly List<string> _installOptions = new();
    private readonly List<string> _generalOptions = new();
    private readonly IFileSystem _fileSystem;

    public RequirementFileFlagCollector(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    public string GetOptions() => string.Join(" ", _indexOptions.Concat(_installOptions).Concat(_generalOptions));

    public void UpdateIndexOptions(string line)
    {
        // As in pip, a later index URL replaces the earlier one, while extra index URLs add up.
        if (!line.StartsWith(ExtraIndexOption))
        {
            _indexOptions.RemoveAll(option => !option.StartsWith(ExtraIndexOption));
        }

        _indexOptions.Add(line);
    }

    // A constraints file is relative to the requirements file that names it.
    public void UpdateInstallOptions(string directoryName, string line) =>
        _installOptions.Add("--constraint " + _fileSystem.Path.GetFullPath(
            _fileSystem.Path.Combine(directoryName, ConstraintOption.Replace(line, string.Empty))));

    public void UpdateGeneralOptions(string line) => _generalOptions.Add(line);
}
