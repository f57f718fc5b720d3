/*
 * Builds the per-scan contexts: a new empty user context, and a project context that wraps the
 * given paths, arguments and private dependency info.
 */
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.Infrastructure;

/// <summary>
/// Builds the user and project contexts of a scan.
/// </summary>
public interface ISourceResolverContextProvider
{
    IUserContext GetUserContext(IScanArguments scanArguments);

    Task<IProjectContext> CreateProjectContext(string projectPath, string temporaryFilesPath, ScanArguments scanArguments, IPrivateDependencyInfo privateDependencyInfo);
}

public sealed class SourceResolverContextProvider : ISourceResolverContextProvider
{
    /// <summary>
    /// scanArguments is not read, and each call returns a new instance.
    /// </summary>
    public IUserContext GetUserContext(IScanArguments scanArguments) => new UserContext();

    /// <summary>
    /// The task is already completed on return, so nothing is awaited here. The concrete
    /// ScanArguments is stored as the context's IScanArguments.
    /// </summary>
    public Task<IProjectContext> CreateProjectContext(string projectPath, string temporaryFilesPath, ScanArguments scanArguments, IPrivateDependencyInfo privateDependencyInfo) =>
        Task.FromResult<IProjectContext>(new ProjectContext(projectPath, temporaryFilesPath, scanArguments, privateDependencyInfo));
}
