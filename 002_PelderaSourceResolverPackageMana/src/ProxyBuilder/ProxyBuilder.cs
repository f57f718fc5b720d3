using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.HttpRequests;

namespace Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;

public sealed class ProxyBuilder : IProxyBuilder
{
    private const string UrlProxy = "http://{0}:{1}";
    private const string UrlProxyWithAuth = "http://{0}:{1}@{2}:{3}";
    private const string JvmFlagsProxy = "-Dhttps.proxyHost={0} -Dhttps.proxyPort={1}";
    private const string JvmFlagsProxyWithAuth = "-Dhttps.proxyHost={0} -Dhttps.proxyPort={1} -Dhttps.proxyUser={2} -Dhttps.proxyPassword={3}";

    public string GetProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false)
    {
        if (proxies.IsNullOrEmpty())
            return string.Empty;

        return GetProxy(GetDefaultProxyData(proxies), jvm);
    }

    public string GetHttpsProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false)
    {
        if (proxies.IsNullOrEmpty())
            return string.Empty;

        return GetProxy(proxies.TryGetValue(ProxyType.Https, out Proxy? httpsProxy) ? httpsProxy : null, jvm);
    }

    public string GetHttpProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false)
    {
        if (proxies.IsNullOrEmpty())
            return string.Empty;

        return GetProxy(proxies.TryGetValue(ProxyType.Http, out Proxy? httpProxy) ? httpProxy : null, jvm);
    }

    private static string GetProxy(Proxy? proxyData, bool jvm = false)
    {
        if (proxyData is null)
            return string.Empty;

        string? proxy = jvm ? BuildProxyJvmFlags(proxyData) : BuildProxyUrl(proxyData);
        return string.IsNullOrEmpty(proxy) ? string.Empty : proxy;
    }

    private static Proxy? GetDefaultProxyData(IDictionary<ProxyType, Proxy> proxies)
    {
        if (proxies.TryGetValue(ProxyType.Https, out Proxy? httpsProxy))
            return httpsProxy;

        return !proxies.TryGetValue(ProxyType.Http, out Proxy? httpProxy) ? null : httpProxy;
    }

    private static string BuildProxyUrl(Proxy proxyData)
    {
        if (string.IsNullOrEmpty(proxyData.User) || string.IsNullOrEmpty(proxyData.Password))
        {
            return string.Format(UrlProxy, proxyData.Host, proxyData.Port);
        }

        string proxy = UrlProxyWithAuth;
        return string.Format(proxy, proxyData.User, proxyData.Password, proxyData.Host, proxyData.Port);
    }

    private static string BuildProxyJvmFlags(Proxy proxyData)
    {
        // Both templates use the https.* property names, even when the data came from the Http
        // entry. Example: host proxy and port 8080 give -Dhttps.proxyHost=proxy
        // -Dhttps.proxyPort=8080.
        if (string.IsNullOrEmpty(proxyData.User) || string.IsNullOrEmpty(proxyData.Password))
        {
            return string.Format(JvmFlagsProxy, proxyData.Host, proxyData.Port);
        }

        string proxy = JvmFlagsProxyWithAuth;
        return string.Format(proxy, proxyData.Host, proxyData.Port, proxyData.User, proxyData.Password);
    }
}
