// Stand-in of the calendar web APIs that the calendar parts call (Microsoft Graph's and Google Calendar's calendar
// routes): one small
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

    // data: { "graph": { "accessToken", "timeZone", "calendars": [ { "id", "name", "hexColor", "isDefaultCalendar", "events": [ Graph events ] } ] },
    //         "google": { "accessToken", "calendars": [ { "id", "summary", "description", "backgroundColor", "events": [ Google events ] } ] } }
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

    public string GoogleRoot => BaseAddress + "google/calendar/v3";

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

            (int Status, JsonNode Body) answer;
            try
            {
                answer = Route(context.Request);
            }
            catch (Exception ex)
            {
                answer = Error(400, ex.Message);
            }

            var (status, body) = answer;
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
        if (path.StartsWith("/graph/v1.0/"))
            return Graph(request, path["/graph/v1.0".Length..]);
        return path.StartsWith("/google/calendar/v3/") ? Google(request, path["/google/calendar/v3".Length..]) : Error(404, "NotFound");
    }

    private (int, JsonNode) Google(HttpListenerRequest request, string path)
    {
        var google = _data["google"]!;
        if (request.Headers["Authorization"] != "Bearer " + (string?)google["accessToken"])
            return Error(401, "authError");

        var calendars = google["calendars"]!.AsArray();
        if (path == "/users/me/calendarList")
            return (200, GooglePage(calendars.Select(c => WithoutEvents(c!)).ToArray(), request));

        var route = Regex.Match(path, "^/(?:users/me/calendarList/([^/]+)|calendars/([^/]+)/events)$");
        var id = Uri.UnescapeDataString(route.Groups[1].Success ? route.Groups[1].Value : route.Groups[2].Value);
        var calendar = calendars.FirstOrDefault(c => (string?)c!["id"] == id);
        if (!route.Success || calendar == null)
            return Error(404, "notFound");
        if (route.Groups[1].Success)
            return (200, WithoutEvents(calendar));

        var events = InRange(calendar, request.QueryString["timeMin"], request.QueryString["timeMax"], time => (string?)time["dateTime"] ?? (string?)time["date"]);
        return (200, GooglePage(events, request));
    }

    private static JsonObject GooglePage(JsonNode?[] items, HttpListenerRequest request)
    {
        var (page, next) = Slice(items, request.QueryString["pageToken"]);
        return new JsonObject { ["items"] = page, ["nextPageToken"] = next?.ToString(CultureInfo.InvariantCulture) };
    }

    private (int, JsonNode) Graph(HttpListenerRequest request, string path)
    {
        var graph = _data["graph"]!;
        if (request.Headers["Authorization"] != "Bearer " + (string?)graph["accessToken"])
            return Error(401, "InvalidAuthenticationToken");

        var calendars = graph["calendars"]!.AsArray();
        if (path == "/me/calendars")
            return (200, new JsonObject { ["value"] = new JsonArray(calendars.Select(c => WithoutEvents(c!)).ToArray()) });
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

        var events = InRange(calendar, request.QueryString["startDateTime"], request.QueryString["endDateTime"], time => (string?)time["dateTime"]);
        var (page, next) = Slice(events, request.QueryString["$skip"]);
        var result = new JsonObject { ["value"] = page };
        if (next != null)
        {
            var query = HttpUtility.ParseQueryString(request.Url!.Query);
            query["$skip"] = next.Value.ToString(CultureInfo.InvariantCulture);
            result["@odata.nextLink"] = new UriBuilder(request.Url) { Query = query.ToString() }.Uri.AbsoluteUri;
        }
        return (200, result);
    }

    // The calendar's events that overlap [from, to).
    private static JsonNode?[] InRange(JsonNode calendar, string? from, string? to, Func<JsonNode, string?> time) =>
        calendar["events"]!.AsArray()
            .Where(e => Utc(time(e!["start"]!)) < Utc(to) && Utc(time(e!["end"]!)) > Utc(from))
            .ToArray();

    private static JsonNode WithoutEvents(JsonNode calendar)
    {
        var copy = calendar.DeepClone().AsObject();
        copy.Remove("events");
        return copy;
    }

    // The page of the items from the given index on, and the next page's index where there is one.
    private static (JsonArray Page, int? Next) Slice(JsonNode?[] items, string? from)
    {
        var skip = int.TryParse(from, out var value) ? value : 0;
        var page = new JsonArray(items.Skip(skip).Take(PageSize).Select(i => i!.DeepClone()).ToArray());
        return (page, skip + PageSize < items.Length ? skip + PageSize : null);
    }

    private static DateTime Utc(string? time) =>
        DateTime.Parse(time!, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

    private static (int, JsonNode) Error(int status, string code) =>
        (status, new JsonObject { ["error"] = new JsonObject { ["code"] = code } });
}
