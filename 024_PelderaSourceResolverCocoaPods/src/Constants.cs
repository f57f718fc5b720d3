/*
 * File names and the podspec extension used across the CocoaPods analyzers, resolver and parser,
 * plus a list of proxy environment variable names.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.CocoaPods;

public static class Constants
{
    public const string ManifestFileName = "Podfile";
    public const string LockFileName = "Podfile.lock";
    public const string ConfigurationFileExtension = ".podspec";
    public static readonly IEnumerable<string> ProxyEnvVarsNames = new List<string>()
    {
        "https_proxy",
        "all_proxy",
    };
}
