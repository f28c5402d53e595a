using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Plugins.Tests;

public sealed class GoogleCalendarTests : IDisposable
{
    private const string TypeName = "ManicTime/GoogleCalendar";
    private static readonly DateTime Day = new(2026, 12, 14);
    private readonly CalendarServer.CalendarServer server;
    private readonly TestHost host = new(typeof(GoogleCalendarPlugin).Assembly);

    public GoogleCalendarTests()
    {
        server = new CalendarServer.CalendarServer(JsonNode.Parse($$"""
            { "google": { "accessToken": "google-token", "calendars": [
              { "id": "work", "summary": "Work", "backgroundColor": "#3366CC", "events": [
                {{Timed("w1", "Design review", 9, 10)}}, {{Timed("w2", "Late deploy", 27, 29)}}, {{Timed("w3", "Retro", 33, 34)}} ] },
              { "id": "home", "summary": "Home", "backgroundColor": "#109618", "events": [
                {{AllDay("h1", "Holiday", 0, 1)}}, {{AllDay("h2", "Trip", 1, 2)}} ] } ] } }
            """)!);
        host.AppSettings.Set(DayStartShiftExtensions.DayStartShiftKey, "04:00");
        host.Services.GetRequiredService<GoogleCalendarService>().ApiRoot = server.GoogleRoot;
    }

    public void Dispose()
    {
        server.Dispose();
        host.Dispose();
    }

    private static string Timed(string id, string summary, int startHour, int endHour) =>
        $$"""{ "id": "{{id}}", "summary": "{{summary}}", "start": { "dateTime": "{{new DateTimeOffset(Day.AddHours(startHour)):o}}" }, "end": { "dateTime": "{{new DateTimeOffset(Day.AddHours(endHour)):o}}" } }""";

    private static string AllDay(string id, string summary, int startDay, int endDay) =>
        $$"""{ "id": "{{id}}", "summary": "{{summary}}", "start": { "date": "{{Day.AddDays(startDay):yyyy-MM-dd}}" }, "end": { "date": "{{Day.AddDays(endDay):yyyy-MM-dd}}" } }""";

    // A timeline whose sign-in saved its token in the content dir's store (issued now, an hour to live).
    private Timeline SignedInTimeline(string accessToken = "google-token", params string[] calendars)
    {
        var timeline = (GoogleCalendarTimeline)host.Loader.TimelineTypes.Create(TypeName, TypeName);
        timeline.TimelineKey = Guid.NewGuid().ToString();
        timeline.CalendarsToShow = calendars.Length > 0 ? calendars : ["work", "home"];
        new FileDataStore(host.Services.GetRequiredService<PluginContext>().ContentDir, true)
            .StoreAsync(timeline.TimelineKey, new TokenResponse { AccessToken = accessToken, ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow })
            .Wait();
        return timeline;
    }

    private Task<(DayViewLoadResult? Result, Exception? Error)> LoadDay(Timeline timeline) => host.LoadDay(timeline, Day.AddHours(4), Day.AddHours(28));

    [Fact]
    public void PluginRegistersItsTimelineLoaderFetcherWizardAndSourceType()
    {
        var loader = host.Loader;

        Assert.IsType<GoogleCalendarTimeline>(loader.TimelineTypes.Create(TypeName, TypeName));
        Assert.IsType<GoogleCalendarDayViewLoader>(loader.SourceTypes.DayViewLoaders[TypeName]);
        Assert.IsType<GoogleCalendarActivityFetcher>(loader.SourceTypes.ActivityFetchers[TypeName]);
        Assert.IsType<AddGoogleCalendarTimelineViewModel>(loader.SourceTypes.AddTimelineViewModelFactories[TypeName]());
        Assert.True(loader.SourceTypes.SourceTypes.ContainsKey(TypeName));
    }

    [Fact]
    public async Task DayViewGroupsTheDaysEventsPerCalendar()
    {
        var (result, error) = await LoadDay(SignedInTimeline());

        Assert.Null(error);
        Assert.Equal(
        [
            ("Design review", "Work", Day.AddHours(9), Day.AddHours(10)),
            ("Late deploy", "Work", Day.AddHours(27), Day.AddHours(28)),
            ("Holiday", "Home", Day.AddHours(4), Day.AddHours(28))
        ], result!.Activities.Select(a => (a.DisplayName, a.Group.DisplayName, a.StartTime.DateTime, a.EndTime.DateTime)));
        Assert.Equal(ColorHelper.ToRgb("#3366CC"), result.Activities[0].Group.Color);
    }

    [Fact]
    public void FetcherWalksTheDatesFromTheLastBack()
    {
        var fetcher = host.Loader.SourceTypes.ActivityFetchers[TypeName];
        var date = DateOnly.FromDateTime(Day).DayNumber;

        var activities = fetcher.Enumerate(SignedInTimeline(calendars: "work"), date, date + 1, "", DefaultNodeBehavior.Include);

        Assert.Equal(["Retro", "Late deploy", "Late deploy", "Design review"], activities.Select(a => a.DisplayName));
    }

    [Fact]
    public async Task EditingATimelineWhoseCalendarsCantBeListedShowsTheError()
    {
        var wizard = (AddGoogleCalendarTimelineViewModel)host.Loader.SourceTypes.AddTimelineViewModelFactories[TypeName]();
        wizard.State = new TimelineEditorWizardState { EditedTimeline = SignedInTimeline("expired") };
        var shown = new TaskCompletionSource();
        wizard.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(wizard.ConnectionSuccessful))
                shown.TrySetResult();
        };

        wizard.OnViewLoaded(false);
        await shown.Task.WaitAsync(TimeSpan.FromMinutes(1));

        Assert.NotNull(wizard.Error);
        Assert.False(wizard.ConnectionSuccessful);
    }

    [Fact]
    public async Task RefusedTokenReachesTheErrorCallback()
    {
        var (result, error) = await LoadDay(SignedInTimeline("expired"));

        Assert.Null(result);
        Assert.NotNull(error);
    }
}
