/*
 * Contract for the resolver's entry points: logging sandbox events by resource name, creating
 * sandboxes and package manager sandboxes (both return a string), checking for an existing
 * resolver result for a project path, and scanning a project. The second ScanProjectAsync overload
 * also takes private dependency info.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.SandboxManagement;

namespace Peldera.SourceResolver;

public interface ISourceResolver
{
    Task LogSandboxEvents(string resourceName);
    Task<string> CreateSandbox(SandboxParameters sandboxParameters);
    Task<string> CreatePackageManagersSandbox(IEnumerable<ExecutionEnvironment> executionEnvironments);

    Task<SourceResolverResult> CheckIfScaResolverResult(ScanArguments scanArguments, string projectPath);
    Task<SourceResolverResult> ScanProjectAsync(string projectPath, ScanArguments clientScanArguments, IReadOnlyCollection<ExecutionEnvironment> executionEnvironments);
    Task<SourceResolverResult> ScanProjectAsync(string projectPath, ScanArguments clientScanArguments,
        IReadOnlyCollection<ExecutionEnvironment> executionEnvironments, IPrivateDependencyInfo privateDependencyInfo);
}
