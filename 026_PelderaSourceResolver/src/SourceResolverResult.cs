/*
 * Holds the output of one scan: metadata about the run, the files analysed, the dependency
 * resolution results and an optional SBOM. The collections start empty and ScanMetadata starts
 * null until set. Every property has a public setter, which a JSON round trip relies on.
 */
using Peldera.SourceResolver.DependenciesResolution.SbomGeneration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver;

/// <summary>
/// What a scan produced; saved as JSON (".dormevia-results.json") and read back as it was.
/// </summary>
public sealed class SourceResolverResult
{
    public ScanMetadata ScanMetadata { get; set; }
    public IReadOnlyCollection<FileMetadata> AnalyzedFiles { get; set; } = [];
    public IReadOnlyCollection<DependencyResolutionResult> DependencyResolutionResults { get; set; } = [];
    public SbomResult? SbomResult { get; set; }
}

/// <summary>
/// Timing, target package and delta scan reference of the run that produced the result.
/// </summary>
public sealed class ScanMetadata
{
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string ScanPath { get; set; }
    public ScanArguments ScanArguments { get; set; }
    public string PackageName { get; set; }
    public string PackageVersion { get; set; }
    public string PackageType { get; set; }
    public bool DeltaScan { get; set; }
    public Guid DeltaScanReferenceScanId { get; set; }
    public bool DeltaScanReferenceScanIdStored { get; set; }
}
