namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

/// <summary>
/// Who the scan runs for.
/// </summary>
public interface IUserContext
{
}

public sealed class UserContext : IUserContext
{
}

public interface IUserContextProvider
{
    void SetUserContext(IUserContext userContext);

    void ResetUserContext();
}

public sealed class UserContextProvider : IUserContextProvider
{
    private IUserContext _userContext;

    public void SetUserContext(IUserContext userContext) => _userContext = userContext;

    public void ResetUserContext() => _userContext = null;
}
