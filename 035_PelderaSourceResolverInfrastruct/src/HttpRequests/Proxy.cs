/*
 * Proxy settings that scan arguments key by ProxyType; the port is kept as text.
 */
namespace Peldera.SourceResolver.Infrastructure.HttpRequests;

public enum ProxyType
{
    Http,
    Https
}

public sealed class Proxy
{
    public string Host { get; set; }
    public string Port { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
}
