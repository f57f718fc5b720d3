/*
 * Returns the analyzed files plus the file metadata read from a signature file in the scan
 * directory.
 */
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.Interfaces.FingerprintsParser
{
    public interface IFingerprintsFileParser
    {
        Task<IReadOnlyCollection<FileMetadata>> AppendResultsFromFingerprintsFile(IReadOnlyCollection<FileMetadata> analyzedFiles, string scanDir);
    }
}
