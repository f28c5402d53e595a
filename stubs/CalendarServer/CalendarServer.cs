// Stand-in of the calendar web APIs that the calendar parts call (Microsoft Graph's calendar routes): one small
// HTTP server on 127.0.0.1 that serves, from a JSON document, the events that fall in the asked range (two to a
// page), and refuses a request without the expected bearer token. Event times are read as UTC.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace CalendarServer;

public sealed class CalendarServer : IDisposable
{
    private const int PageSize = 2;
    private readonly HttpListener _listener = new();
    private readonly JsonNode _data;

    // data: { "graph": { "accessToken", "timeZone", "calendars": [ { "id", "name", "hexColor", "isDefaultCalendar", "events": [ Graph events ] } ] } }
    public CalendarServer(JsonNode data)
    {
        _data = data;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseAddress = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseAddress);
        _listener.Start();
        Task.Run(Serve);
    }

    public string BaseAddress { get; }

    public string GraphRoot => BaseAddress + "graph/v1.0";

    public void Dispose() => _listener.Close();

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

            var (status, body) = Route(context.Request);
            var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private (int Status, JsonNode Body) Route(HttpListenerRequest request)
    {
        var path = request.Url!.AbsolutePath;
        return path.StartsWith("/graph/v1.0/") ? Graph(request, path["/graph/v1.0".Length..]) : Error(404, "NotFound");
    }

    private (int, JsonNode) Graph(HttpListenerRequest request, string path)
    {
        var graph = _data["graph"]!;
        if (request.Headers["Authorization"] != "Bearer " + (string?)graph["accessToken"])
            return Error(401, "InvalidAuthenticationToken");

        var calendars = graph["calendars"]!.AsArray();
        if (path == "/me/calendars")
            return (200, Page(calendars.Select(c => WithoutEvents(c!)).ToArray(), request));
        if (path == "/me/mailboxSettings/timeZone")
            return (200, new JsonObject { ["value"] = (string?)graph["timeZone"] });

        var view = Regex.Match(path, "^/(?:me|users/[^/]+)(?:/calendars/([^/]+))?/calendarView$");
        if (!view.Success)
            return Error(404, "NotFound");
        var calendar = view.Groups[1].Success
            ? calendars.FirstOrDefault(c => (string?)c!["id"] == Uri.UnescapeDataString(view.Groups[1].Value))
            : calendars.FirstOrDefault(c => (bool?)c!["isDefaultCalendar"] == true);
        if (calendar == null)
            return Error(404, "ErrorItemNotFound");

        var from = Utc(request.QueryString["startDateTime"]);
        var to = Utc(request.QueryString["endDateTime"]);
        var events = calendar["events"]!.AsArray()
            .Where(e => Utc((string?)e!["start"]!["dateTime"]) < to && Utc((string?)e!["end"]!["dateTime"]) > from)
            .ToArray();
        return (200, Page(events, request));
    }

    private static JsonNode WithoutEvents(JsonNode calendar)
    {
        var copy = calendar.DeepClone().AsObject();
        copy.Remove("events");
        return copy;
    }

    // One page of the items from $skip on, with the link to the next page where there is one.
    private static JsonObject Page(JsonNode?[] items, HttpListenerRequest request)
    {
        var skip = int.TryParse(request.QueryString["$skip"], out var value) ? value : 0;
        var page = new JsonObject { ["value"] = new JsonArray(items.Skip(skip).Take(PageSize).Select(i => i!.DeepClone()).ToArray()) };
        if (skip + PageSize < items.Length)
        {
            var query = HttpUtility.ParseQueryString(request.Url!.Query);
            query["$skip"] = (skip + PageSize).ToString(CultureInfo.InvariantCulture);
            page["@odata.nextLink"] = new UriBuilder(request.Url) { Query = query.ToString() }.Uri.AbsoluteUri;
        }
        return page;
    }

    private static DateTime Utc(string? time) =>
        DateTime.Parse(time!, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

    private static (int, JsonNode) Error(int status, string code) =>
        (status, new JsonObject { ["error"] = new JsonObject { ["code"] = code } });
}
