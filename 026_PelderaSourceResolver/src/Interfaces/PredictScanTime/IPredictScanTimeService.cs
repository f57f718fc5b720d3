using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Interfaces.PredictScanTime
{
    public interface IPredictScanTimeService
    {
        /// <summary>
        /// True when the estimate could be logged from the project's past scans.
        /// </summary>
        Task<bool> LogEstimatedScanTime();
        Task LogEstimatedScanTime(IEnumerable<ManifestResolvingConfiguration> manifests);
    }
}
