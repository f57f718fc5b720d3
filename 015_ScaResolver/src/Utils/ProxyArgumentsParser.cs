/*
 * Parses proxy arguments of the form type:host:port, optionally followed by @user:password, into
 * at most one proxy per type, http or https. Each string is matched against one regular
 * expression. A string that fails to match, or a second proxy of a type already seen, aborts the
 * whole parse with an ArgumentException.
 */
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.Infra;
using System.Text.RegularExpressions;

namespace ScaResolver.Utils;

public static class ProxyArgumentsParser
{
    private const string TypeField = "type";
    private const string HostField = "host";
    private const string PortField = "port";
    private const string UsernameField = "username";
    private const string PasswordField = "password";

    /// <summary>
    /// The pattern has no start anchor, so text before the type is ignored, and the password group
    /// runs to the end and may hold colons. Example: "http:proxy.local:8080@bob:pa:ss" gives host
    /// proxy.local, port 8080, user bob and password pa:ss.
    /// </summary>
    private static readonly Regex ProxyRegex = new("(?<type>http|https)(\\:)(?<host>[0-9a-zA-Z-.]+)(\\:)(?<port>\\d{1,5})((\\@)(?<username>[^:@]+)(\\:)(?<password>.+))?$");

    public static IDictionary<ProxyType, Proxy> ParseProxies(ICollection<string> proxies)
    {
        Dictionary<ProxyType, Proxy> proxyDictionary = [];

        foreach (var proxy in proxies)
        {
            if (ProxyRegex.IsMatch(proxy))
            {
                var match = ProxyRegex.Match(proxy);

                string typeSchema = match.Groups[TypeField].Value;
                string host = match.Groups[HostField].Value;
                string port = match.Groups[PortField].Value;
                string username = match.Groups[UsernameField].Value;
                string password = match.Groups[PasswordField].Value;

                (ProxyType proxyType, Proxy proxyArg) = typeSchema.ToLower() switch
                {
                    "http" => (ProxyType.Http, new Proxy { Host = host, Port = port }),
                    "https" => (ProxyType.Https, new Proxy { Host = host, Port = port }),
                    _ => throw new ArgumentException("Unable to retrieve proxy type. Please make sure you are using http and/or https as proxy types.")
                };

                // Credentials are set only when both parts are present. The password text may name
                // an environment variable, whose value is then used instead.
                if (!username.IsNullOrEmpty() && !password.IsNullOrEmpty())
                {
                    proxyArg.User = username;
                    proxyArg.Password = password.EnvironmentVariableOrValue();
                }

                // A duplicate type throws rather than letting the later entry replace the earlier
                // one.
                if (proxyDictionary.ContainsKey(proxyType))
                {
                    throw new ArgumentException("Proxy type already exists. Please make sure there is only one proxy for each type (HTTP and/or HTTPS).");
                }
                else
                {
                    proxyDictionary[proxyType] = proxyArg;
                }
            }
            else
            {
                throw new ArgumentException($"Unable to retrieve proxy string components.\n" +
                    $"Proxy strings should be http:HOSTNAME:PORT and/or https:HOSTNAME:PORT .\n" +
                    $"If the proxy needs authentication, please include it as so: http:HOSTNAME:PORT@USERNAME:PASSWORD and/or https:HOSTNAME:PORT@USERNAME:PASSWORD .");
            }
        }

        return proxyDictionary;
    }
}
