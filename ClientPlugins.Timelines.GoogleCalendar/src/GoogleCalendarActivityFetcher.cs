/*
 * Streams calendar events as activities for a timeline, one day at a time from the last requested
 * day back to the first. Each day's bounds come from the configured day-start shift. The importer
 * builds groups and activities through factories bound to the timeline, and each day's events are
 * yielded latest-ending first, so the whole sequence runs backwards in time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;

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
        // The shift is read once before the loop, so every day in one enumeration uses the same
        // boundaries.
        var dayStartShift = _appSettings.GetSnapshot().GetDayStartShift();
        // Counts down: startDate 5 and endDate 7 give days 7, 6, 5; startDate after endDate yields
        // nothing.
        for (var date = endDate; date >= startDate; --date)
        {
            // The timeline must be a GoogleCalendarTimeline, or the cast throws.
            var activities = _googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)timeline).TimelineKey,
                () => _timelineEntityFactory.Create<Group>(timeline),
                () => _timelineEntityFactory.Create<Activity>(timeline),
                ((GoogleCalendarTimeline)timeline).CalendarsToShow,
                WindowsDayStartShiftHelper.AsStartDateTime(date, (TimeSpan)dayStartShift),
                WindowsDayStartShiftHelper.AsEndDateTime(date, (TimeSpan)dayStartShift))
                .OrderByDescending(a => a.EndTime);

            foreach (var activity in activities)
            {
                // The importer is called for a day only when enumeration reaches it, so stopping
                // early skips earlier days.
                yield return activity;
            }
        }
    }
}
