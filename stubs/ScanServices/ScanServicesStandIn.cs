// Stand-in for the delta-scan resolver service and the hash-matching service, on HttpListener. It reads the
// resolver's own settings (environment variables BrimeDorDomain, DeltaScanResolverApi, DeltaScanResolverApiResource,
// HashMatchingApi) and listens on their hosts, e.g. http://127.0.0.1:5380. Reference scans are kept in memory per
// project and hash for the TTL they were posted with; on-prem scans' links to cloud scans are acknowledged. Hash
// matching reads fingerprints.json in $SCAN_SERVICES_STUB_DATA (default <temp>/scan-services-stub):
// {"<fingerprint value>": "<type>#-#<name>#-#<version>"}; a file matches a package when one of its fingerprints does.
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ScanServices;

public record ReferenceScan(Guid ScanId, DateTimeOffset CreationDateTime);
public record ReferenceScanPost(Guid ScanId, bool IsOnPrem, int TtlInDays);
public record Fingerprint(string Type, string Value);
public record FileMetadata(string RelativePath, List<Fingerprint>? Fingerprints);
public record PackageMatch(string PackageId, List<FileMetadata> FilesMetadata, double Certainty);

public sealed class ScanServicesStandIn : IDisposable
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<string, (ReferenceScan Scan, DateTimeOffset ExpiresAt)> _references = new();
    private readonly Regex _reference, _link, _match;
    private readonly string _dataFolder = Environment.GetEnvironmentVariable("SCAN_SERVICES_STUB_DATA") is { Length: > 0 } folder
        ? folder : Path.Combine(Path.GetTempPath(), "scan-services-stub");

    public static void Main()
    {
        using var standIn = new ScanServicesStandIn();
        Console.WriteLine("Scan services stand-in listening on " + string.Join(", ", standIn._listener.Prefixes));
        Thread.Sleep(Timeout.Infinite);
    }

    public ScanServicesStandIn()
    {
        static string Setting(string name) =>
            Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException($"Environment variable '{name}' is not set.");
        static Regex Route(string api, string rest) => new($"^/{Regex.Escape(api.Trim('/'))}/{rest}$".Replace("//", "/"));
        var domain = new Uri(Setting("BrimeDorDomain"));
        var linkApi = new Uri(Setting("DeltaScanResolverApi"));
        _reference = Route(Setting("DeltaScanResolverApiResource"), "project/([^/]+)/hash/([^/]+)/reference-scan");
        _link = Route(linkApi.AbsolutePath, "scan/([^/]+)/link-reference-scan");
        _match = Route(Setting("HashMatchingApi"), "match/([^/]+)");
        foreach (var origin in new[] { domain, linkApi }.Select(u => u.GetLeftPart(UriPartial.Authority) + "/").Distinct())
            _listener.Prefixes.Add(origin);
        _listener.Start();
        _ = Task.Run(Serve);
    }

    public void Dispose() => _listener.Close();

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) when (!_listener.IsListening) { return; }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var (method, path) = (context.Request.HttpMethod, context.Request.Url!.AbsolutePath);
        T Body<T>() => JsonSerializer.Deserialize<T>(context.Request.InputStream, Json)!;
        var (status, answer) = (method, _reference.Match(path), _link.Match(path), _match.Match(path)) switch
        {
            ("GET", { Success: true } m, _, _) => _references.TryGetValue(m.Groups[1].Value + "/" + m.Groups[2].Value, out var kept) &&
                                                 kept.ExpiresAt > DateTimeOffset.Now ? (200, kept.Scan) : (404, null),
            ("POST", { Success: true } m, _, _) => Post(m.Groups[1].Value + "/" + m.Groups[2].Value, Body<ReferenceScanPost>()),
            ("PUT", _, { Success: true }, _) => (200, (object?)null),
            ("POST", _, _, { Success: true }) => (200, Match(Body<List<FileMetadata>>())),
            _ => (404, (object?)null)
        };
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        if (answer != null) JsonSerializer.Serialize(context.Response.OutputStream, answer, Json);
        context.Response.Close();
    }

    private (int, object?) Post(string key, ReferenceScanPost post)
    {
        _references[key] = (new ReferenceScan(post.ScanId, DateTimeOffset.Now), DateTimeOffset.Now.AddDays(post.TtlInDays));
        return (200, null);
    }

    private object Match(List<FileMetadata> files)
    {
        var table = Path.Combine(_dataFolder, "fingerprints.json");
        var packages = File.Exists(table) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(table))! : new();
        var matches = files
            .Select(f => (File: f, PackageId: f.Fingerprints?.Select(p => packages.GetValueOrDefault(p.Value)).FirstOrDefault(id => id != null)))
            .Where(m => m.PackageId != null)
            .GroupBy(m => m.PackageId!, m => m.File)
            .Select(g => new PackageMatch(g.Key, g.ToList(), 1));
        return new { PackageMatches = matches, Dependencies = Array.Empty<object>() };
    }
}
