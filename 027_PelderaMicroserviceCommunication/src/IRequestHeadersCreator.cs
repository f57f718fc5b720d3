/*
 * Headers to add to outgoing service requests; the result may be null.
 */
namespace Peldera.MicroserviceCommunication;

public interface IRequestHeadersCreator
{
    IDictionary<string, string>? CreateAllHeaders();
}
