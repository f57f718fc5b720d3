/*
 * Turns the per-manifest resolution statuses of a SourceResolverResult into risk report warnings.
 * A result in which nothing needed resolving yields one fixed warning. Otherwise each manifest
 * whose status is neither FullResults nor ShouldNotBeResolved yields a warning coded with that
 * status name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

namespace Peldera.SourceResolver.ScanResults;

public static class RiskReportWarningProvider
{
    private const string NoManifestFileWarningCode = "NoManifestFilesScanned";
    private static readonly string[] NonWarningResolverStatuses = { nameof(DependencyResolverStatus.FullResults), nameof(DependencyResolverStatus.ShouldNotBeResolved) };

    public static IEnumerable<RiskReportWarningDto> GenerateRiskReportWarnings(SourceResolverResult sourceResolverResult)
    {
        // All returns true on an empty list, so a result with no manifests at all also produces
        // the single NoManifestFilesScanned warning, which uses the code as its affected file too.
        if (sourceResolverResult.DependencyResolutionResults.All(r => r.DependencyResolverStatus == DependencyResolverStatus.ShouldNotBeResolved))
        {
            return new RiskReportWarningDto()
            {
                AffectedFile = NoManifestFileWarningCode,
                WarningCode = NoManifestFileWarningCode
            }.ToSingleItemArray();
        }

        // Statuses are compared by their enum names against the nameof list, and the query is
        // lazy, running again each time the returned sequence is enumerated.
        return sourceResolverResult.DependencyResolutionResults.Where(r => ShouldGenerateWarningMessage(r.DependencyResolverStatus.ToString())).Select(r => new RiskReportWarningDto()
        {
            AffectedFile = r.PackageManagerFile,
            WarningCode = r.DependencyResolverStatus.ToString()
        });
    }

    private static bool ShouldGenerateWarningMessage(string dependencyResolverStatus)
    {
        return !NonWarningResolverStatuses.Contains(dependencyResolverStatus);
    }
}
