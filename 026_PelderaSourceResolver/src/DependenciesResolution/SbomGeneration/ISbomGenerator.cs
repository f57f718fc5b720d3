/*
 * Contract for building an SbomResult from dependency resolution results and binary file metadata,
 * tied to one scan id.
 */
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

public interface ISbomGenerator
{
	Task<SbomResult> GenerateSbom(IReadOnlyCollection<DependencyResolutionResult> dependencyResolutionResults,
		IReadOnlyCollection<FileMetadata> binaryFiles, Guid scanArgumentsScanId);
}
