using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar;

// The part's Microsoft Graph client: calendars, calendar views (following the next-page links) and the
// mailbox time zone, read with the signed-in user's access token.
public class DataAccessApi(GlobalAppSettings appSettings)
{
    public const string ApiRootSettingKey = "ExchangeCalendarGraphApiRoot";
    private const string DefaultApiRoot = "https://graph.microsoft.com/v1.0";
    private static readonly HttpClient HttpClient = new();
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private string ApiRoot => appSettings.GetSnapshot().Get<string>(ApiRootSettingKey) ?? DefaultApiRoot;

    public async Task<Office365CalendarData[]> GetCalendars(string accessToken) =>
        await GetAll<Office365CalendarData>(accessToken, ApiRoot + "/me/calendars").ToArrayAsync().ConfigureAwait(false);

    public IAsyncEnumerable<CalendarItem> GetCalendarItemsForCalendar(string accessToken, string calendarId, DateTime from, DateTime to) =>
        GetAll<CalendarItem>(accessToken, CalendarView($"/me/calendars/{Uri.EscapeDataString(calendarId)}", from, to));

    // The calendar of the user, or of the signed-in user when there is none.
    public IAsyncEnumerable<CalendarItem> GetCalendarItemsForUser(string accessToken, string? userId, DateTime from, DateTime to) =>
        GetAll<CalendarItem>(accessToken, CalendarView(userId == null ? "/me" : $"/users/{Uri.EscapeDataString(userId)}", from, to));

    public async Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken)
    {
        var setting = await Get<Value<string>>(accessToken, ApiRoot + "/me/mailboxSettings/timeZone").ConfigureAwait(false);
        return new Office365TimeZone(setting.Items);
    }

    private string CalendarView(string owner, DateTime from, DateTime to) =>
        $"{ApiRoot}{owner}/calendarView?startDateTime={Uri.EscapeDataString(from.ToUniversalTime().ToString("o"))}" +
        $"&endDateTime={Uri.EscapeDataString(to.ToUniversalTime().ToString("o"))}";

    private async IAsyncEnumerable<T> GetAll<T>(string accessToken, string? url)
    {
        while (url != null)
        {
            var page = await Get<Value<List<T>>>(accessToken, url).ConfigureAwait(false);
            foreach (var item in page.Items)
                yield return item;
            url = page.NextLink;
        }
    }

    private static async Task<T> Get<T>(string accessToken, string url)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await HttpClient.SendAsync(request).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<T>(JsonOptions).ConfigureAwait(false))!;
    }

    private record Value<T>(
        [property: JsonPropertyName("value")] T Items,
        [property: JsonPropertyName("@odata.nextLink")] string? NextLink);
}
