/*
 * Describes whether a scan can be a delta scan. DeltaScanInfo carries the scan's ids and settings,
 * one DeltaScanInfoDetails for the whole scan, and one per package manager key. The details and
 * the dictionary start as new objects, so they are not null unless replaced; the string properties
 * start null.
 */
namespace Peldera.SourceResolver.Infrastructure.DeltaScan;

/// <summary>
/// Whether a scan can reuse a reference scan, for the whole scan and per package manager.
/// </summary>
public sealed class DeltaScanInfo
{
    public string TenantId { get; set; }
    public string ProjectId { get; set; }
    public string ScanId { get; set; }
    public bool DeltaScanEnable { get; set; }
    public int DeltaScanTtl { get; set; }
    public DeltaScanInfoDetails DeltaScanInfoDetails { get; set; } = new();
    public Dictionary<string, DeltaScanInfoDetails> PackageManagersDeltaScanInfoDetails { get; set; } = new();
}

public sealed class DeltaScanInfoDetails
{
    public string Hash { get; set; }
    public string CacheKey { get; set; }
    public bool PotentialDeltaScan { get; set; }
    public bool DeltaScan { get; set; }
    public Guid ReferenceScanId { get; set; }
    public bool ReferenceScanIdStored { get; set; }
    public bool FixedPackagesVersions { get; set; }
    public double ReferenceScanElapsedTime { get; set; }
}
