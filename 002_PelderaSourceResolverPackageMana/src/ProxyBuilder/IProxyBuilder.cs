using Peldera.SourceResolver.Infrastructure.HttpRequests;

namespace Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;

/// <summary>
/// A proxy as a URL, or with jvm as Java's -Dhttps.proxy* flags; empty when there is none.
/// </summary>
public interface IProxyBuilder
{
    string GetProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false);
    string GetHttpsProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false);
    string GetHttpProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false);
}
