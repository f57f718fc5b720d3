namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

/// <summary>
/// Which files the folder analysis keeps: those matching IncludePattern and neither exclude.
/// </summary>
public sealed class FolderAnalyzerParameters
{
    public ScanFilePattern ExcludePattern { get; init; } = new();
    public ScanFilePattern UserExcludePattern { get; init; } = new();
    public ScanFilePattern IncludePattern { get; init; } = new();
}
