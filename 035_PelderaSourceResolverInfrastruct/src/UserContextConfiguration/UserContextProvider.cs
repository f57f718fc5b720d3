/*
 * Keeps one user context per instance; SetUserContext replaces it, null included, and
 * ResetUserContext sets it back to null.
 */
namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

public sealed class UserContextProvider : IUserContextProvider
{
    private IUserContext _userContext;

    public void SetUserContext(IUserContext userContext) => _userContext = userContext;

    public void ResetUserContext() => _userContext = null;
}
