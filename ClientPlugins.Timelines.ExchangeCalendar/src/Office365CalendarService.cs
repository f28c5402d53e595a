/*
 * Wraps calendar reads for a signed-in Office 365 user: every public method first makes sure the
 * shared credentials are fresh, then reads the access token from them and passes it to the data
 * access API. A timeline can be passed in, and when a refresh happens the new token data is copied
 * onto it and saved through the timelines message client. Calendar lists, per-calendar items, the
 * time zone and filtered user events are all fetched through that one credentials object, so calls
 * share whatever token the last refresh produced.
 */
using System.Runtime.CompilerServices;
using Finkit.ManicTime.Client.Main.Logic;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365CalendarService
{
    private readonly Office365Authentication authentication;
    /// <summary>
    /// Single credentials object shared by all methods; its AccessToken is read right after each
    /// Authenticate call, so Authenticate must run first.
    /// </summary>
    private readonly Office365Credentials globCredentials;
    private readonly TimelinesMessageClient timelinesMessageClient;
    private readonly DataAccessApi dataAccessApi;

    public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication,
        TimelinesMessageClient timelinesMessageClient, DataAccessApi dataAccessApi)
    {
        this.globCredentials = globCredentials;
        this.authentication = authentication;
        this.timelinesMessageClient = timelinesMessageClient;
        this.dataAccessApi = dataAccessApi;
    }

    /// <summary>
    ///     Gets all the calendar entries for the selected calendars (or the default calendar when none are selected),
    ///     along with the calendar data
    /// </summary>
    /// <param name="from">From date</param>
    /// <param name="to">To date</param>
    /// <param name="timeline">Timeline information</param>
    /// <returns>
    ///     An async enumerable of <see cref="CalendarWithItems" />
    /// </returns>
    public async IAsyncEnumerable<CalendarWithItems> GetSelectedCalendarsWithItems(DateTime from, DateTime to,
        ExchangeCalendarTimeline? timeline = null)
    {
        await Authenticate(timeline).ConfigureAwait(false);

        // The full list is always fetched; the selection below only filters it locally.
        var allCalendars = await dataAccessApi.GetCalendars(globCredentials.AccessToken!).ConfigureAwait(false);

        var selectedCalendarIds = timeline?.SelectedCalendars;

        IReadOnlyList<Office365CalendarData> calendars;
        // A non-empty selection keeps only the calendars whose Id is in it, in the order of
        // allCalendars; selected ids with no matching calendar are silently dropped.
        if (!EnumerableHelper.IsNullOrEmpty(selectedCalendarIds))
        {
            calendars = allCalendars
                .Where(c => selectedCalendarIds!.Contains(c.Id))
                .ToList();
        }
        else
        {
            // With no selection, every calendar flagged IsDefault is kept, so the result may hold
            // zero, one or several calendars.
            calendars = allCalendars
                .Where(c => c.IsDefault)
                .ToList();
        }

        foreach (var calendar in calendars)
        {
            // All items of one calendar are gathered into an array before it is yielded, so
            // calendars are fetched one after another and never interleaved.
            var items = await GetCalendarItems(calendar.Id, from, to).ToArrayAsync();

            yield return new CalendarWithItems(calendar, items);
        }

        // Re-yields the API's items for one calendar, using the token read when enumeration
        // starts.
        async IAsyncEnumerable<CalendarItem> GetCalendarItems(string calendarId, DateTime timeFrom, DateTime timeTo)
        {
            await foreach (var item in dataAccessApi.GetCalendarItemsForCalendar(
                                   globCredentials.AccessToken!,
                                   calendarId,
                                   timeFrom,
                                   timeTo)
                               .ConfigureAwait(false))
            {
                yield return item;
            }
        }
    }

    /// <summary>
    ///     Gets all the calendars for the user
    /// </summary>
    /// <param name="timeline">Timeline information</param>
    /// <returns>An array of <see cref="Office365CalendarData" /></returns>
    public async Task<Office365CalendarData[]> GetCalendars(ExchangeCalendarTimeline? timeline = null)
    {
        await Authenticate(timeline).ConfigureAwait(false);

        return await dataAccessApi.GetCalendars(globCredentials.AccessToken!).ConfigureAwait(false);
    }


    /// <summary>
    ///     Gets all the calendars in a format suitable for the calendar viewModel
    /// </summary>
    public async Task<Office365CalendarViewModelItem[]> GetCalendarViewModelItems()
    {
        // No timeline is passed, so a refresh triggered here is not saved to any timeline.
        var calendars = await GetCalendars().ConfigureAwait(false);
        return calendars.Select(c => new Office365CalendarViewModelItem
            {
                Id = c.Id,
                Name = c.Name,
                IsChecked = false,
                CalendarColor = ClientColorHelper.FromArgb(
                    c.Color.IsNullOrEmpty() ? Office365DefaultCalendarColor.Get() : c.Color.ToArgb())
            })
            .ToArray();
    }

    /// <summary>
    ///     Gets the timezone setting for the user.
    /// </summary>
    /// <param name="timeline">Optional timeline for authentication</param>
    /// <returns>An <see cref="Office365TimeZone" /> with the timezone information</returns>
    public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline? timeline = null)
    {
        await Authenticate(timeline).ConfigureAwait(false);

        return await dataAccessApi.GetCalendarTimeZoneSetting(globCredentials.AccessToken!).ConfigureAwait(false);
    }

    /// <summary>
    ///     Lists the events of the user's calendar (or the signed-in user's, when there is no user id) between from
    ///     and to. For each role whose root prefix is set (organizer: AppExchangeCalendarRootActivity, invited:
    ///     AppExchangeCalendarRootInvited, unless "nodata"), only the events whose subject starts with it.
    /// </summary>
    public Office365CalendarEvent[] ListEventsForDate(GlobalAppSettings appSettings, string? userId, string? authorizeUrl,
        string? accessToken, DateTime from, DateTime to, bool forceRefresh)
    {
        // Runs authentication synchronously, blocking the caller until it completes.
        Authenticate(null).GetAwaiter().GetResult();
        // The user's items are read as a blocking sequence and wrapped as events; organizer events
        // are checked against the activity root and all others against the invited root.
        return dataAccessApi.GetCalendarItemsForUser(globCredentials.AccessToken!, userId, from, to)
            .ToBlockingEnumerable()
            .Select(item => new Office365CalendarEvent(item))
            .Where(ev => HasRootPrefix(ev.IsOrganizer ? appSettings.AppExchangeCalendarRootActivity : appSettings.AppExchangeCalendarRootInvited, ev.Subject))
            .ToArray();
    }

    /// <summary>
    /// The prefix match is ordinal and case-sensitive, so root "Work" keeps "Work: plan" but drops
    /// "work: plan".
    /// </summary>
    private static bool HasRootPrefix(string root, string subject) =>
        root == "nodata" || subject.StartsWith(root, StringComparison.Ordinal);

    private async Task Authenticate(ExchangeCalendarTimeline? timeline,
        CancellationToken cancellationToken = default)
    {
        // Refreshes when the token expires within five minutes: valid until 10:03 UTC at 10:00 UTC
        // gives 10:03 < 10:05, so it refreshes.
        if (globCredentials.ValidUntilUtc <
            DateTime.UtcNow.Add(TimeSpan.FromMinutes(5)))
        {
            // Without a stored token cache only a full authentication is possible; with one, a
            // silent refresh is tried instead.
            if (globCredentials.SerializedTokenCache == null)
            {
                await authentication.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await authentication.RefreshTokenSilentlyAsync(false, cancellationToken).ConfigureAwait(false);
            }

            // Credentials are copied to the timeline only when a refresh actually ran.
            if (timeline is not null)
            {
                SaveCredentialsToTimelines(timeline);
            }
        }
    }

    private void SaveCredentialsToTimelines(ExchangeCalendarTimeline timeline)
    {
        timeline.AccessToken = globCredentials.AccessToken;
        timeline.ValidUntilUtc =
            SharedDateTimeHelper.FormatIso8601(globCredentials.ValidUntilUtc);
        // The token cache bytes are stored on the timeline as an int array, one element per byte.
        timeline.SerializedTokenCache = globCredentials.SerializedTokenCache.Select(b => (int)b)
            .ToArray();
        timeline.SerializedTokenCacheFormat = globCredentials.SerializedTokenCacheFormat;

        // Saving blocks on the result, and the timestamp returned by the save is written back onto
        // the timeline object.
        var status = timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
        timeline.Timestamp = status.Timestamp;
    }
}
