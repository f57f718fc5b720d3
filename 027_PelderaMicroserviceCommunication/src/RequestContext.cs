/*
 * Platform, account type and origin of a request, each empty by default.
 */
namespace Peldera.MicroserviceCommunication;

public class RequestContext
{
    public string Platform { get; set; } = "";
    public string AccountType { get; set; } = "";
    public string RequestOrigin { get; set; } = "";
}
