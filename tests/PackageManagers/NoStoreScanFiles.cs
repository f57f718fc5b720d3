using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

namespace ScaResolver.Tests.PackageManagers;

/// <summary>
/// Stores nothing, for the tests that run a package manager's options analyzer without storage.
/// </summary>
internal sealed class NoStoreScanFiles : IStoreScanFiles
{
    public Task Store(string workingDirectory, IScanArguments scanArguments, IEnumerable<string> filesRelativePaths) =>
        Task.CompletedTask;
}
