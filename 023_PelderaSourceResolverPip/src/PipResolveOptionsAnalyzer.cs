/*
 * Concrete Pip options analyzer that hands all of its dependencies to
 * PipResolveOptionsAnalyzerBase and inherits its full behavior, overriding neither setuptools
 * handling nor option creation.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

namespace Peldera.SourceResolver.Pip;

/// <inheritdoc />
internal sealed class PipResolveOptionsAnalyzer : PipResolveOptionsAnalyzerBase
{
    /// <summary>
    /// The only member this subclass defines besides the constructor; it reports false, and every
    /// resolve option it produces comes from the inherited base logic.
    /// </summary>
    public override bool IsQuickAnalyzer => false;
    public PipResolveOptionsAnalyzer(
        IFileSystem fileSystem,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreScanFiles storeScanFiles,
        IExtendedLogger logger,
        ICancellationTokenProvider cancellationTokenProvider,
        IFeatureFlagsProvider featureFlagsProvider)
    : base(fileSystem, executionTimeCollector, scanArgumentsProvider, storeScanFiles, logger, cancellationTokenProvider, featureFlagsProvider) { }
}
