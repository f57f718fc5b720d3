/*
 * Declares one asynchronous call taking a working directory, scan arguments and relative file
 * paths.
 */
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

public interface IStoreScanFiles
{
    Task Store(string workingDirectory, IScanArguments scanArguments, IEnumerable<string> filesRelativePaths);
}
