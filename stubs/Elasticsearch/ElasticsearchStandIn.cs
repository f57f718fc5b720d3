// Stand-in for an Elasticsearch 7 server: listens on a free port of 127.0.0.1 (Url) in this process, keeps the
// documents indexed with POST/PUT <index>/_doc[/<id>] in memory, and answers <index patterns>/_search with the
// documents of the matching indices that a query of term, terms and bool (filter/must/must_not) clauses selects,
// "size" of them (default 10), in the order of the first "sort" field (its text, "asc" or "desc") when one is given.
// "x.keyword" fields are read as "x". GET / answers the client's product check.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Elasticsearch;

public sealed class ElasticsearchStandIn : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly List<(string Index, string Id, JsonObject Source)> _documents = [];

    public string Url { get; }

    public ElasticsearchStandIn()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(Serve);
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
        var request = context.Request;
        var segments = request.Url!.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        var body = request.HasEntityBody ? JsonNode.Parse(request.InputStream) : null;
        var (status, answer) = segments switch
        {
            [""] => (200, new JsonObject { ["name"] = "stand-in", ["cluster_name"] = "stand-in", ["tagline"] = "You Know, for Search",
                ["version"] = new JsonObject { ["number"] = "7.17.5", ["build_flavor"] = "default" } }),
            [var index, "_doc", .. var id] when body is JsonObject source => (201, Store(index, id.FirstOrDefault(), source)),
            [var indices, "_search"] => Search(indices, body as JsonObject ?? []),
            _ => (404, new JsonObject { ["error"] = $"no handler for {request.HttpMethod} {request.Url.AbsolutePath}" })
        };

        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=UTF-8";
        context.Response.AddHeader("X-Elastic-Product", "Elasticsearch");
        var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    /// <summary>
    /// Each call appends a new document, so indexing an id twice keeps both copies and always
    /// answers "created", unlike Elasticsearch, which replaces the document and answers "updated".
    /// </summary>
    private JsonObject Store(string index, string? id, JsonObject source)
    {
        id ??= Guid.NewGuid().ToString("N");
        lock (_documents) _documents.Add((index, id, source));
        return new JsonObject { ["_index"] = index, ["_id"] = id, ["result"] = "created" };
    }

    private (int, JsonObject) Search(string indices, JsonObject body)
    {
        var patterns = indices.Split(',').Select(p => new Regex("^" + Regex.Escape(p).Replace(@"\*", ".*") + "$")).ToList();
        List<(string Index, string Id, JsonObject Source)> found;
        try
        {
            lock (_documents) found = _documents.Where(d => patterns.Any(p => p.IsMatch(d.Index)) && Matches(body["query"], d.Source)).ToList();
        }
        catch (NotSupportedException e)
        {
            return (400, new JsonObject { ["error"] = e.Message });
        }

        if (body["sort"] is JsonArray { Count: > 0 } sort && sort[0] is JsonObject { Count: 1 } first && first.First() is var (field, order))
        {
            var descending = (order is JsonObject options ? options["order"] : order)?.ToString() == "desc";
            // Sorts by the field's text with ordinal comparison, so numbers order as strings ("10"
            // before "9"), unlike Elasticsearch, which sorts numeric fields by value.
            found = (descending ? found.OrderByDescending(d => Field(d.Source, field), StringComparer.Ordinal)
                : found.OrderBy(d => Field(d.Source, field), StringComparer.Ordinal)).ToList();
        }

        // Only "size" is honoured; a "from" offset is ignored and hits always start at the first
        // match, unlike Elasticsearch, which skips that many hits.
        var hits = found.Take(body["size"]?.GetValue<int>() ?? 10)
            .Select(d => (JsonNode)new JsonObject { ["_index"] = d.Index, ["_id"] = d.Id, ["_score"] = 0.0, ["_source"] = d.Source.DeepClone() });
        return (200, new JsonObject
        {
            ["took"] = 1, ["timed_out"] = false,
            ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
            ["hits"] = new JsonObject
            {
                ["total"] = new JsonObject { ["value"] = found.Count, ["relation"] = "eq" },
                ["max_score"] = 0.0,
                ["hits"] = new JsonArray(hits.ToArray())
            }
        });
    }

    private static bool Matches(JsonNode? query, JsonObject document)
    {
        if (query is not JsonObject { Count: 1 } clause)
        {
            return query is null;
        }

        var (kind, value) = clause.First();
        return kind switch
        {
            "match_all" => true,
            "bool" => Clauses(value!["filter"]).Concat(Clauses(value["must"])).All(c => Matches(c, document))
                && !Clauses(value["must_not"]).Any(c => Matches(c, document)),
            "term" => value!.AsObject().First() is var (field, term)
                && Field(document, field) == (term is JsonObject options ? options["value"] : term)?.ToString(),
            "terms" => value!.AsObject().First() is var (field, terms)
                && terms!.AsArray().Any(t => t?.ToString() == Field(document, field)),
            _ => throw new NotSupportedException($"query {kind} is not supported")
        };
    }

    private static IEnumerable<JsonNode?> Clauses(JsonNode? node) => node switch
    {
        JsonArray all => all,
        null => [],
        _ => [node]
    };

    private static string? Field(JsonObject document, string field)
    {
        JsonNode? node = document;
        foreach (var part in (field.EndsWith(".keyword") ? field[..^".keyword".Length] : field).Split('.'))
        {
            node = (node as JsonObject)?[part];
        }

        return node?.ToString();
    }

    public void Dispose() => _listener.Close();
}
