/*
 * Identity of the current caller: tenant, user, teams, and whether a service made the request.
 */
namespace Peldera.MicroserviceCommunication;

public interface ICurrentAuthenticationProvider
{
    string GetTenantId();
    string GetUserId();
    IEnumerable<string>? GetUserTeams();
    bool IsServiceRequest();
}
