using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Main.Logic;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Util.Store;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    // Reads a timeline's Google calendars with the credential that its sign-in keeps in the content dir's token
    // store, under the timeline's key.
    public class GoogleCalendarService
    {
        private const string ClientId = "YOUR_CLIENT_ID";
        private const string ClientSecret = "YOUR_CLIENT_SECRET";
        private static readonly string[] Scopes = ["https://www.googleapis.com/auth/calendar.readonly"];
        private static readonly HttpClient HttpClient = new();
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
        private readonly string _contentDir;

        public GoogleCalendarService(string contentDir)
        {
            _contentDir = contentDir;
        }

        // The Calendar API's root.
        public string ApiRoot { get; set; } = "https://www.googleapis.com/calendar/v3";

        private ClientSecrets Secrets => new() { ClientId = ClientId, ClientSecret = ClientSecret };

        // Signs in in the user's browser, unless the store already holds the timeline's token.
        public Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken) =>
            GoogleWebAuthorizationBroker.AuthorizeAsync(Secrets, Scopes, timelineKey, cancellationToken, new FileDataStore(_contentDir, true));

        public async Task<GoogleCalendarWithEvents[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            var accessToken = await GetStoredAccessToken(timelineKey).ConfigureAwait(false);
            var calendars = new List<GoogleCalendarWithEvents>();
            foreach (var calendarId in calendarIds ?? [])
            {
                var calendar = await Get<CalendarEntry>(accessToken, $"{ApiRoot}/users/me/calendarList/{Uri.EscapeDataString(calendarId)}").ConfigureAwait(false);
                var events = await GetAll<EventEntry>(accessToken,
                        $"{ApiRoot}/calendars/{Uri.EscapeDataString(calendarId)}/events?singleEvents=true" +
                        $"&timeMin={Uri.EscapeDataString(new DateTimeOffset(from).ToString("o"))}&timeMax={Uri.EscapeDataString(new DateTimeOffset(to).ToString("o"))}")
                    .ConfigureAwait(false);
                calendars.Add(new GoogleCalendarWithEvents(calendar.Id, calendar.Summary, ColorHelper.ToRgb(calendar.BackgroundColor),
                    events.Select(e => new GoogleCalendarEvent(e.Id, e.Summary, e.Location, e.Description, e.Start.Date != null, e.Start.ToTime(), e.End.ToTime())).ToArray()));
            }
            return calendars.ToArray();
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            var accessToken = await GetStoredAccessToken(timelineKey).ConfigureAwait(false);
            var calendars = await GetAll<CalendarEntry>(accessToken, $"{ApiRoot}/users/me/calendarList").ConfigureAwait(false);
            return calendars.Select(c => new GoogleCalendarListItem
                {
                    Id = c.Id,
                    Summary = c.Summary,
                    Description = c.Description,
                    BackgroundColor = (SolidColorBrush)new SolidColorBrush(ClientColorHelper.FromArgb(ColorHelper.ToRgb(c.BackgroundColor))).GetAsFrozen()
                })
                .ToArray();
        }

        private async Task<string> GetStoredAccessToken(string timelineKey)
        {
            var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = Secrets,
                Scopes = Scopes,
                DataStore = new FileDataStore(_contentDir, true)
            });
            var token = await flow.LoadTokenAsync(timelineKey, CancellationToken.None).ConfigureAwait(false)
                        ?? throw new InvalidOperationException($"The timeline {timelineKey} isn't signed in to Google.");
            return await new UserCredential(flow, timelineKey, token).GetAccessTokenForRequestAsync().ConfigureAwait(false);
        }

        // Every page, following the next page's token.
        private static async Task<List<T>> GetAll<T>(string accessToken, string url)
        {
            var items = new List<T>();
            string pageToken = null;
            do
            {
                var page = await Get<Page<T>>(accessToken, pageToken == null ? url : $"{url}{(url.Contains('?') ? '&' : '?')}pageToken={Uri.EscapeDataString(pageToken)}")
                    .ConfigureAwait(false);
                items.AddRange(page.Items ?? []);
                pageToken = page.NextPageToken;
            } while (pageToken != null);
            return items;
        }

        private static async Task<T> Get<T>(string accessToken, string url)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await HttpClient.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>(JsonOptions).ConfigureAwait(false);
        }

        private record Page<T>(List<T> Items, string NextPageToken);

        private record CalendarEntry(string Id, string Summary, string Description, string BackgroundColor);

        private record EventEntry(string Id, string Summary, string Location, string Description, EventTime Start, EventTime End);

        // A timed event's dateTime, or an all-day event's date (local midnight).
        private record EventTime(DateTimeOffset? DateTime, string Date)
        {
            public DateTimeOffset ToTime() => DateTime?.ToLocalTime() ?? new DateTimeOffset(DateOnly.Parse(Date, System.Globalization.CultureInfo.InvariantCulture).ToDateTime(TimeOnly.MinValue));
        }
    }

    public record GoogleCalendarWithEvents(string Id, string Title, int Color, GoogleCalendarEvent[] CalendarEvents);

    public record GoogleCalendarEvent(string Id, string Summary, string Location, string Description, bool IsAllDay, DateTimeOffset StartTime, DateTimeOffset EndTime);
}
