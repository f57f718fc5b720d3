/*
 * Implements IUserContext with no members, so instances carry no data.
 */
namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

public sealed class UserContext : IUserContext
{
}
