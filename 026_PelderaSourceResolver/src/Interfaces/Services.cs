using Nest;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Interfaces.FingerprintsParser
{
    public interface IFingerprintsFileParser
    {
        Task<IReadOnlyCollection<FileMetadata>> AppendResultsFromFingerprintsFile(IReadOnlyCollection<FileMetadata> analyzedFiles, string scanDir);
    }
}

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

namespace Peldera.SourceResolver.Interfaces.ElasticClient
{
    public interface IScaElasticClient
    {
        IElasticClient ElasticClient { get; }
        string Environment { get; }
        IEnumerable<string> ExcludedTenants { get; }
    }
}

namespace Peldera.SourceResolver.Interfaces.TempFolderManagement
{
    public interface ITempFolderCreator
    {
        DisposableFolder CreateFolderForTemporaryFiles(IScanArguments scanArguments, string projectPath);
    }
}
