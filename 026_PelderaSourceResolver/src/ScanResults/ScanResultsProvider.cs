/*
 * Sends one source resolver result to a scan-results service as four record sets: manifests,
 * fingerprints, risk-report warnings and dependencies. StoreEvidencesAsync starts all four private
 * store methods together and waits for them. The delta-scan path stores only fingerprints, and
 * CopyScanEvidencesDeltaScanAsync asks the client to copy evidences from one scan id to another.
 * Each public method logs a failure and rethrows it wrapped in StoreEvidencesException. When a
 * store step finds nothing to send, it logs that and skips the client call.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.ScanResults.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.ScanResults;

public sealed class ScanResultsProvider(IScanResultsClient scanResultsClient, IExtendedLogger logger) : IScanResultsProvider
{
    private readonly IScanResultsClient _scanResultsClient = scanResultsClient;
    private readonly IExtendedLogger _logger = logger;

    public async Task StoreEvidencesAsync(Guid scanId, SourceResolverResult scanResult)
    {
        try
        {
            // All four tasks are created before the first await, so the four posts run at the same
            // time. If one fails, the others are not cancelled. Awaiting WhenAll rethrows only the
            // first inner exception, and that is the one wrapped below.
            Task task0 = StoreManifestToScanResultsAsync(scanId, scanResult);
            Task task1 = StoreFingerprintsToScanResultsAsync(scanId, scanResult);
            Task task2 = StoreWarningsResultsAsync(scanId, scanResult);
            Task task3 = StoreDependenciesToScanResultsAsync(scanId, scanResult);
            await Task.WhenAll(task0, task1, task2, task3);
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to store evidences in scan-results", ex);
            throw new StoreEvidencesException(ex);
        }
    }

    public async Task StoreEvidencesDeltaScanAsync(Guid scanId, SourceResolverResult scanResult)
    {
        try
        {
            // Delta scans send only fingerprints; manifests, warnings and dependencies are not
            // posted here.
            await StoreFingerprintsToScanResultsAsync(scanId, scanResult);
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to store evidences delta scan in scan-results", ex);
            throw new StoreEvidencesException(ex);
        }
    }

    public async Task CopyScanEvidencesDeltaScanAsync(Guid sourceScanId, Guid targetScanId)
    {
        try
        {
            _logger.Info($"Copy scan evidences for delta scan in scan-results, from {sourceScanId} to {targetScanId}");
            await _scanResultsClient.PostCopyScanEvidencesDeltaScanAsync(sourceScanId, targetScanId);
            _logger.Info($"Successfully copy scan evidences for delta scan in scan-results, from {sourceScanId} to {targetScanId}");
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to copy scan evidences delta scan in scan-results", ex);
            throw new StoreEvidencesException(ex);
        }
    }

    private async Task StoreManifestToScanResultsAsync(Guid scanId, SourceResolverResult scanResult)
    {
        // Results with an Unknown module type are dropped. Each manifest records how many
        // dependencies its result maps to. DistinctBy keeps the first result per ManifestPath, so
        // two results for the same file give one manifest carrying the first result's type, status
        // and count.
        var manifests = scanResult?.DependencyResolutionResults?
            .Where(r => r.ResolvingModuleType != ResolvingModuleType.Unknown)
            .Select(r => new ManifestDto(
                r.PackageManagerFile,
                r.ResolvingModuleType.ToString(),
                r.DependencyResolverStatus.ToString(),
                r.Message,
                r.Map().Count()))
            .DistinctBy(x => x.ManifestPath)
            .ToList();
        if (!manifests.IsNullOrEmpty())
        {
            _logger.Info("Sending manifests to store in scan-results");
            await _scanResultsClient.PostManifestsAsync(scanId, manifests);
            _logger.Info("Successfully sent manifests to scan-results");
        }
        else
        {
            _logger.Info("Manifests does not exists. No manifests to store in scan-results");
        }
    }

    private async Task StoreFingerprintsToScanResultsAsync(Guid scanId, SourceResolverResult scanResult)
    {
        List<FingerprintDto> fingerprints = [];
        if (scanResult?.AnalyzedFiles != null && scanResult.AnalyzedFiles.Any())
        {
            // Within each analyzed file, fingerprints are grouped by Type and only the first of
            // each type is kept, so a file with two values of one type yields one entry. The final
            // grouping on (FilePath, Type) then dedupes across files. If two analyzed files share
            // a relative path, only the first file's fingerprint of each type is sent.
            fingerprints.AddRange(scanResult.AnalyzedFiles
                .Select(analyzedFile =>
                {
                    return new
                    {
                        analyzedFile,
                        groupedFingerprintsInFile = analyzedFile.Fingerprints.GroupBy(f => f.Type).Select(g => g.FirstOrDefault())
                    };
                })
                .SelectMany(t =>
                    t.groupedFingerprintsInFile
                    .Where(groupedFingerprint => groupedFingerprint is not null)
                    .Select(groupedFingerprint => new { t, groupedFingerprint }))
                .Select(i => new FingerprintDto(
                    i.t.analyzedFile.Size,
                    i.t.analyzedFile.RelativePath,
                    i.groupedFingerprint.Type.ToString(),
                    i.groupedFingerprint.Value))
                .GroupBy(s => new { s.FilePath, s.Type })
                .Select(s => s.First()));
            // This branch posts even when the analyzed files carry no fingerprints, in which case
            // the count is zero.
            _logger.Info($"Sending {fingerprints.Count} fingerprints to store in scan-results");
            await _scanResultsClient.PostFingerprintsAsync(scanId, fingerprints);
            _logger.Info($"Successfully sent fingerprints to scan-results");
        }
        else
        {
            _logger.Info("No fingerprints to store in scan-results");
        }
    }

    private async Task StoreWarningsResultsAsync(Guid scanId, SourceResolverResult scanResult)
    {
        // ToList materializes the warnings once, so the Any check and the post do not enumerate
        // the generator twice.
        var riskReportWarnings = RiskReportWarningProvider.GenerateRiskReportWarnings(scanResult)?.ToList();
        if (riskReportWarnings is not null && riskReportWarnings.Any())
        {
            _logger.Info("Sending warnings to store in scan-results");
            await _scanResultsClient.PostWarningsAsync(scanId, riskReportWarnings);
            _logger.Info($"Successfully sent warnings to scan-results");
        }
        else
        {
            _logger.Info("Warnings does not exists. No warnings to store in scan-results");
        }
    }

    private async Task StoreDependenciesToScanResultsAsync(Guid scanId, SourceResolverResult scanResult)
    {
        // Map is called here again, separately from the manifest step, and its outputs from every
        // resolution result are flattened into one list. A null result or null result list gives
        // an empty list.
        List<DependencyDto> dependenciesTree =
            scanResult?.DependencyResolutionResults?
            .SelectMany(r => r.Map())
            .ToList() ?? [];
        // Dependencies with the same Name, Version and NodeId are collapsed to the first one. For
        // example, five entries holding two such duplicates leave four.
        var collapsedDependenciesTree = dependenciesTree
            .GroupBy(d => new { d.Name, d.Version, d.NodeId })
            .Select(d => d.First())
            .ToList();
        if (dependenciesTree.Count != collapsedDependenciesTree.Count)
        {
            // Grouping is recomputed only for logging, with at most ten duplicated samples. Each
            // sample is printed through the dependency type's own ToString.
            var collapsedDependenciesTreeCounts = dependenciesTree
                .GroupBy(d => new { d.Name, d.Version, d.NodeId })
                .Where(d => d.Count() > 1)
                .Select(x => x.First())
                .Take(10)
                .ToList();
            if (collapsedDependenciesTreeCounts.Count != 0)
            {
                _logger.Warning($"Duplications of dependencies exists: {string.Join(",", collapsedDependenciesTreeCounts)}");
            }
        }

        // Only the collapsed tree is posted, so the service never receives duplicate (Name,
        // Version, NodeId) entries.
        if (collapsedDependenciesTree.Count != 0)
        {
            _logger.Info("Sending dependencies to store in scan-results");
            await _scanResultsClient.PostDependenciesAsync(scanId, collapsedDependenciesTree);
            _logger.Info("Successfully sent dependencies to scan-results");
        }
        else
        {
            _logger.Info("No dependencies to store in scan-results");
        }
    }
}
