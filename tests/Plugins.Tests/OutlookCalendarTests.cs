using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Xunit;

namespace Plugins.Tests;

public class OutlookCalendarTests
{
    private const string TypeName = "ManicTime/OutlookCalendar";

    [Fact]
    public void PluginRegistersItsTimelineLoaderFetcherAndWizard()
    {
        using var host = new TestHost(typeof(OutlookCalendarPlugin).Assembly);
        var loader = host.Loader;

        Assert.IsType<OutlookCalendarTimeline>(loader.TimelineTypes.Create(TypeName, TypeName));
        Assert.IsType<OutlookCalendarDayViewLoader>(loader.SourceTypes.DayViewLoaders[TypeName]);
        Assert.IsType<OutlookCalendarActivityFetcher>(loader.SourceTypes.ActivityFetchers[TypeName]);
        Assert.IsType<AddOutlookCalendarSourceTimelineViewModel>(loader.SourceTypes.AddTimelineViewModelFactories[TypeName]());
        Assert.True(loader.SourceTypes.SourceTypes.ContainsKey(TypeName));
    }

    [Fact]
    public async Task LoaderReportsItsTimelineWithTheErrorWhenNoOutlookRuns()
    {
        using var host = new TestHost(typeof(OutlookCalendarPlugin).Assembly);
        var timeline = host.Loader.TimelineTypes.Create(TypeName, TypeName);

        var (result, error) = await host.LoadDay(timeline, DateTime.Today, DateTime.Today.AddDays(1));

        Assert.Null(result);
        Assert.NotNull(error);
    }

    [Fact]
    public void GroupsFollowTheFirstKnownCategoryElseTheDefault()
    {
        var groups = new OutlookGroups();
        Assert.Throws<Exception>(() => groups.GetGroup(""));

        var work = new Group { DisplayName = "Work" };
        var calendar = new Group { DisplayName = "Calendar" };
        groups.Add(work);
        groups.SetDefaultGroup(calendar);

        Assert.Same(calendar, groups.GetGroup(""));
        Assert.Same(work, groups.GetGroup("Work; Personal"));
        Assert.Same(calendar, groups.GetGroup("Personal; Work"));
    }

    [Fact]
    public void ColourMapCoversOutlooksColoursOnly()
    {
        Assert.Equal(ColorHelper.RgbValuesToColor(0xFF, 0x8C, 0x00), OutlookGroups.MapOutlookColorToColor(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
    }
}
