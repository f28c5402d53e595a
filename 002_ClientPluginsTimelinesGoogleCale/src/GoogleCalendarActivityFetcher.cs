using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.ManicTimeGrammar;
using Oblatix.ManicTime.Shared.Time;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarActivityFetcher : IActivityFetcher
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GoogleCalendarImporter _googleCalendarImporter;
    private readonly GlobalAppSettings _appSettings;

    public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
        GoogleCalendarImporter googleCalendarImporter,
        GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _googleCalendarImporter = googleCalendarImporter;
        _appSettings = globalAppSettings;
    }

    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
        DefaultNodeBehavior defaultNodeBehavior)
    {
        var dayStartShift = _appSettings.GetSnapshot().GetDayStartShift();
        for (var date = endDate; date >= startDate; --date)
        {
            var activities = _googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)timeline).TimelineKey,
                () => _timelineEntityFactory.Create<Group>(timeline),
                () => _timelineEntityFactory.Create<Activity>(timeline),
                ((GoogleCalendarTimeline)timeline).CalendarsToShow,
                WindowsDayStartShiftHelper.AsStartDateTime(date, (TimeSpan)dayStartShift),
                WindowsDayStartShiftHelper.AsEndDateTime(date, (TimeSpan)dayStartShift))
                .OrderByDescending(a => a.EndTime);

            foreach (var activity in activities)
            {
                yield return activity;
            }
        }
    }
}
