/*
 * Stores a SourceResolverResult as evidences for a scan, either in full or as a delta scan, and
 * copies evidences from one scan to another.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;
using System;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.ScanResults;

public interface IScanResultsProvider
{
   Task StoreEvidencesAsync(Guid scanId, SourceResolverResult scanResult);
   Task StoreEvidencesDeltaScanAsync(Guid scanId, SourceResolverResult scanResult);
   Task CopyScanEvidencesDeltaScanAsync(Guid sourceScanId, Guid targetScanId);
}
