/*
 * Sends the results of one scan, identified by a Guid. Manifests, fingerprints, warnings and
 * dependencies each go in a separate asynchronous post, and a further call copies evidences from a
 * source scan to a target scan for delta scans.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

namespace Peldera.SourceResolver.ScanResults;

public interface IScanResultsClient
{
    Task PostManifestsAsync(Guid scanId, IEnumerable<ManifestDto> manifests);
    Task PostFingerprintsAsync(Guid scanId, IEnumerable<FingerprintDto> fingerprints);
    Task PostWarningsAsync(Guid scanId, IEnumerable<RiskReportWarningDto> warnings);
    Task PostDependenciesAsync(Guid scanId, IEnumerable<DependencyDto> dependencies);
    Task PostCopyScanEvidencesDeltaScanAsync(Guid sourceScanId, Guid targetScanId);
}
