namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

/// <summary>
/// Who the scan runs for.
/// </summary>
public interface IUserContext
{
}
