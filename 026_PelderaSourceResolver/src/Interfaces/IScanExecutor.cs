/*
 * ScanProjectAsync runs a whole scan over the given execution environments and returns its result.
 * IScanSettingsBuilder prepares the scan: it takes the scan arguments, creates the user and
 * project contexts asynchronously, and sets or clears the contexts the scan reads.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.Interfaces;

// The resolver's service contracts live in this assembly beside SourceResolverResult, which they return.

public interface IScanExecutor
{
    Task<SourceResolverResult> ScanProjectAsync(IReadOnlyCollection<ExecutionEnvironment> executionEnvironments);
}

public interface IScanSettingsBuilder
{
    void SetupScan(IScanArguments scanArguments);
    void SetupScanContexts(IProjectContext projectContext, IUserContext userContext);
    void CleanScanContexts();
    Task<(IUserContext UserContext, IProjectContext ProjectContext)> InitializeContexts(ScanArguments scanArguments, IPrivateDependencyInfo privateDependencyInfo, string projectPath);
}
