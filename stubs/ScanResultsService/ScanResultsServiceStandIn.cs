// Stand-in for the scan-results HTTP service: listens on a free port of 127.0.0.1 (Url) in this process and keeps in
// memory what is posted to scans/<scanId>/{manifests,fingerprints,warnings,dependencies} (JSON arrays, appended per
// scan and kind); scans/<targetScanId>/copy-evidences with {"sourceScanId"} copies a scan's evidences to another.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;

namespace ScanResultsService;

public sealed class ScanResultsServiceStandIn : IDisposable
{
    public static readonly string[] Kinds = ["manifests", "fingerprints", "warnings", "dependencies"];

    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<string, List<JsonNode>>> _scans = new();

    public string Url { get; }

    public ScanResultsServiceStandIn()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(Serve);
    }

    /// <summary>What the scan holds of one kind of evidence, in the order posted.</summary>
    public IReadOnlyList<JsonNode> Evidences(Guid scanId, string kind)
    {
        var list = _scans.GetValueOrDefault(scanId)?.GetValueOrDefault(kind) ?? [];
        lock (list) return list.ToList();
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var segments = context.Request.Url!.AbsolutePath.Trim('/').Split('/');
        var body = context.Request.HttpMethod == "POST" ? JsonNode.Parse(context.Request.InputStream, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) : null;
        context.Response.StatusCode = segments is ["scans", var id, var kind] && Guid.TryParse(id, out var scanId) && body != null
            ? kind switch
            {
                "copy-evidences" => Copy(body["sourceScanId"]!.GetValue<Guid>(), scanId),
                _ when Kinds.Contains(kind) && body is JsonArray items => Append(scanId, kind, items),
                _ => 404
            }
            : 404;
        context.Response.Close();
    }

    private int Append(Guid scanId, string kind, IEnumerable<JsonNode?> items)
    {
        var list = _scans.GetOrAdd(scanId, _ => new()).GetOrAdd(kind, _ => []);
        lock (list) list.AddRange(items.Select(i => i!.DeepClone()));
        return 204;
    }

    private int Copy(Guid sourceScanId, Guid targetScanId)
    {
        if (!_scans.ContainsKey(sourceScanId))
        {
            return 404;
        }

        foreach (var kind in Kinds)
        {
            Append(targetScanId, kind, Evidences(sourceScanId, kind));
        }

        return 204;
    }

    public void Dispose() => _listener.Close();
}
