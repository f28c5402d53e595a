using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using ManicTime.Office365Calendar;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Plugins.Tests;

public sealed class ExchangeCalendarTests : IDisposable
{
    private const string TypeName = "ManicTime/ExchangeCalendar";
    private static readonly DateTime Day = new(2026, 12, 14);
    private readonly CalendarServer.CalendarServer server;
    private readonly TestHost host = new(typeof(ExchangeCalendarPlugin).Assembly);

    public ExchangeCalendarTests()
    {
        server = new CalendarServer.CalendarServer(JsonNode.Parse($$"""
            { "graph": { "accessToken": "graph-token", "timeZone": "UTC", "calendars": [ { "id": "c1", "name": "Calendar", "isDefaultCalendar": true, "events": [
              {{Event("Lunch", 12, 13, true, "")}},
              {{Event("PRJ Alpha planning", 9, 10, true, "Agenda", "ann@example.com", "bob@example.com")}},
              {{Event("MTG Standup", 10, 11, false, "")}},
              {{Event("PRJ Beta review", 33, 34, true, "")}}
            ] } ] } }
            """)!);
        host.AppSettings.Set(DataAccessApi.ApiRootSettingKey, server.GraphRoot);
    }

    public void Dispose()
    {
        server.Dispose();
        host.Dispose();
    }

    private static string Event(string subject, int startHour, int endHour, bool isOrganizer, string bodyPreview, params string[] attendees) =>
        new JsonObject
        {
            ["id"] = subject, ["subject"] = subject, ["bodyPreview"] = bodyPreview, ["isOrganizer"] = isOrganizer,
            ["start"] = new JsonObject { ["dateTime"] = Day.AddHours(startHour).ToString("s"), ["timeZone"] = "UTC" },
            ["end"] = new JsonObject { ["dateTime"] = Day.AddHours(endHour).ToString("s"), ["timeZone"] = "UTC" },
            ["attendees"] = new JsonArray(attendees.Select(a => (JsonNode)new JsonObject { ["emailAddress"] = new JsonObject { ["address"] = a } }).ToArray())
        }.ToJsonString();

    // A timeline with the token that a sign-in saved, restored as the wizard restores it.
    private Timeline SignedInTimeline(string accessToken = "graph-token")
    {
        var timeline = (ExchangeCalendarTimeline)host.Loader.TimelineTypes.Create(TypeName, TypeName);
        timeline.AccessToken = accessToken;
        timeline.ValidUntilUtc = DateTimeOffset.UtcNow.AddHours(1).ToString("o");
        timeline.SerializedTokenCache = [];
        host.Services.GetRequiredService<Office365Credentials>().SetGlobalCredentialsFromTimelineOptions(timeline);
        return timeline;
    }

    private Task<(DayViewLoadResult? Result, Exception? Error)> LoadDay(Timeline timeline) => host.LoadDay(timeline, Day, Day.AddDays(1));

    private void SetRoots(string organized, string invited)
    {
        host.AppSettings.Set("AppExchangeCalendarRootActivity", organized);
        host.AppSettings.Set("AppExchangeCalendarRootInvited", invited);
    }

    [Fact]
    public void PluginRegistersItsTimelineLoaderAndWizard()
    {
        var timeline = host.Loader.TimelineTypes.Create(TimelineTypeNames.Exchange, TimelineTypeNames.Exchange);

        Assert.IsType<ExchangeCalendarTimeline>(timeline);
        Assert.IsType<SingleGroupActivity>(host.Loader.TimelineTypes.Create<Activity>(timeline));
        Assert.IsType<ExchangeCalendarDayViewLoader>(host.Loader.SourceTypes.DayViewLoaders[TypeName]);
        Assert.IsType<AddExchangeCalendarSourceTimelineViewModel>(host.Loader.SourceTypes.AddTimelineViewModelFactories[TypeName]());
    }

    [Fact]
    public async Task DayViewShowsTheDaysEventsUnderTheirRoots()
    {
        SetRoots("PRJ", "MTG");

        var (result, error) = await LoadDay(SignedInTimeline());

        Assert.Null(error);
        var titles = result!.Activities.Select(a => a.DisplayName).ToArray();
        Assert.Equal(
        [
            "] PRJ > Alpha planning\n > PRJ Alpha planning (60 min)\n\nAgenda\n > ann@example.com; bob@example.com",
            "] MTG > Standup\n > MTG Standup (60 min)\n > "
        ], titles);
        Assert.Equal(Day.AddHours(9).ToLocalTime(), result.Activities[0].StartTime.LocalDateTime);
    }

    [Fact]
    public async Task DayViewReportsEachTimelineOnce()
    {
        Timeline first = SignedInTimeline(), second = SignedInTimeline();
        var reported = new List<Timeline[]>();
        var done = new TaskCompletionSource();

        host.Loader.SourceTypes.DayViewLoaders[TypeName].BeginLoad(new() { [first] = null!, [second] = null! }, Day, Day.AddDays(1), (results, error) =>
        {
            reported.Add(results.Keys.ToArray());
            if (reported.Count == 2)
                done.SetResult();
        });
        await done.Task.WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Equal(new[] { new[] { first }, new[] { second } }, reported);
    }

    [Fact]
    public void FetcherListsSeveralDaysOrderedByEndTimeAcrossPages()
    {
        // Through the services: the plug-in stops at a hidden string before it registers the fetcher.
        var fetcher = host.Services.GetRequiredService<ExchangeCalendarActivityFetcher>();
        var date = DateOnly.FromDateTime(Day).DayNumber;

        var activities = fetcher.Enumerate(SignedInTimeline(), date, date + 1, "", DefaultNodeBehavior.Include).ToArray();

        Assert.Equal(["PRJ Alpha planning", "MTG Standup", "Lunch", "PRJ Beta review"], activities.Select(a => a.DisplayName.Split(" (")[0]));
    }

    [Fact]
    public async Task RefusedTokenReachesTheErrorCallbackWithItsTimeline()
    {
        var (result, error) = await LoadDay(SignedInTimeline("expired"));

        Assert.Null(result);
        Assert.NotNull(error);
    }
}
