// Stand-in for the retired YQL web service, for the tests: an HTTP server on 127.0.0.1:8089, reached as a proxy
// (the test project's config sets system.net/defaultProxy to it). It does the html table's work for real: fetches
// the page at url, selects the nodes with the xpath (without one, the body) with HtmlAgilityPack, and answers in
// YQL's JSON form; any other query, or a page that can't be fetched, gets YQL's error object.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;
using HtmlAgilityPack;

namespace Stubs;

static class YqlServer
{
    static readonly Regex HtmlTable = new(@"^\s*select \* from html where url=""([^""]+)""(?: and xpath=""([^""]+)"")?\s*$", RegexOptions.IgnoreCase);
    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    public static async Task Run(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client));
        }
    }

    static async Task Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            string requestLine = await reader.ReadLineAsync() ?? "";
            while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
            string target = requestLine.Split(' ').ElementAtOrDefault(1) ?? "";
            var query = HttpUtility.ParseQueryString(target.Contains('?') ? target[(target.IndexOf('?') + 1)..] : "");
            string body = (await Answer(query["q"] ?? "", query["diagnostics"] == "true")).ToJsonString();
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n"));
            await stream.WriteAsync(bytes);
        }
    }

    static async Task<JsonObject> Answer(string q, bool diagnostics)
    {
        var match = HtmlTable.Match(q);
        if (!match.Success)
            return Error("Query syntax error(s) or unsupported table in: " + q);
        string url = match.Groups[1].Value;
        var page = new HtmlDocument();
        try
        {
            page.LoadHtml(await Http.GetStringAsync(url));
        }
        catch (Exception e)
        {
            return Error("Could not fetch " + url + ": " + e.Message);
        }
        var nodes = page.DocumentNode.SelectNodes(match.Groups[2].Success ? match.Groups[2].Value : "//body")?.ToList() ?? new List<HtmlNode>();
        var result = new JsonObject { ["count"] = nodes.Count, ["created"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), ["lang"] = "en-US" };
        if (diagnostics)
            result["diagnostics"] = new JsonObject { ["url"] = new JsonObject { ["content"] = url } };
        result["results"] = nodes.Count == 0 ? null : ByTag(nodes, new JsonObject());
        return new JsonObject { ["query"] = result };
    }

    static JsonObject Error(string description) => new() { ["error"] = new JsonObject { ["lang"] = "en-US", ["description"] = description } };

    // Elements by tag name: one element as itself, a repeated tag as an array.
    static JsonObject ByTag(IEnumerable<HtmlNode> elements, JsonObject result)
    {
        foreach (var tag in elements.GroupBy(e => e.Name))
            result[tag.Key] = tag.Count() == 1 ? Element(tag.First()) : new JsonArray(tag.Select(Element).ToArray());
        return result;
    }

    // An element: its attributes, its child elements by tag name and its text as "content"; only text: that string.
    static JsonNode Element(HtmlNode node)
    {
        var children = node.ChildNodes.Where(c => c.NodeType == HtmlNodeType.Element).ToList();
        string text = HtmlEntity.DeEntitize(string.Concat(node.ChildNodes.Where(c => c.NodeType == HtmlNodeType.Text).Select(c => c.InnerText))).Trim();
        if (node.Attributes.Count == 0 && children.Count == 0)
            return JsonValue.Create(text);
        var result = new JsonObject();
        foreach (var attribute in node.Attributes)
            result[attribute.Name] = attribute.DeEntitizeValue;
        ByTag(children, result);
        if (text.Length > 0)
            result["content"] = text;
        return result;
    }
}
