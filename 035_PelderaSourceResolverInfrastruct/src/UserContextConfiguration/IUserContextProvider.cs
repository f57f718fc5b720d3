/*
 * Sets the user context a scan runs for, or clears it.
 */
namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

public interface IUserContextProvider
{
    void SetUserContext(IUserContext userContext);

    void ResetUserContext();
}
