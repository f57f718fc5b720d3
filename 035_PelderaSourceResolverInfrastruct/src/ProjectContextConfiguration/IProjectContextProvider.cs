/*
 * Holds the current project context for code that reads it through the container. Set the context
 * before a scan's steps read it. Reset it afterwards: that disposes a disposable context and
 * returns the holder to null.
 */
namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

public interface IProjectContextProvider
{
    IProjectContext GetProjectContext();

    void SetProjectContext(IProjectContext projectContext);

    void ResetProjectContext();
}

/// <summary>
/// Holds the context of the running scan; resetting disposes it.
/// </summary>
public sealed class ProjectContextProvider : IProjectContextProvider
{
    private IProjectContext _projectContext;

    public IProjectContext GetProjectContext() => _projectContext;

    public void SetProjectContext(IProjectContext projectContext) => _projectContext = projectContext;

    public void ResetProjectContext()
    {
        (_projectContext as IDisposable)?.Dispose();
        // Cleared after disposal, so later reads get null instead of a disposed context.
        _projectContext = null;
    }
}
