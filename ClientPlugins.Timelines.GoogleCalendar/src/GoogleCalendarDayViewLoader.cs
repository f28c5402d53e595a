/*
 * Loads Google Calendar events for the day view on a queued background work item, one timeline at
 * a time. Each timeline's events come from GoogleCalendarImporter, using factories bound to that
 * timeline. Every timeline's result or failure is reported through its own onLoadComplete call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarDayViewLoader(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns before any result arrives, and onLoadComplete is invoked from the
            // worker, once per timeline.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // A failure for one timeline is reported with a null result and its
                        // exception, and the loop moves on to the next timeline.
                        try
                        {
                            // Every key must be a GoogleCalendarTimeline, or the cast throws into
                            // the catch below. Each result carries an empty folder array.
                            onLoadComplete(new[] {timeline}.ToDictionary(a => a, a => new DayViewLoadResult(
                                _googleCalendarImporter.GetEvents(((GoogleCalendarTimeline) timeline).TimelineKey,
                                    () => _timelineEntityFactory.Create<Group>(timeline),
                                    () => _timelineEntityFactory.Create<Activity>(timeline),
                                    ((GoogleCalendarTimeline) timeline).CalendarsToShow, fromLocalTime, toLocalTime),
                                new Folder[0], null)), null);
                        }
                        catch (Exception e)
                        {
                            onLoadComplete(new[] {timeline}.ToDictionary(a => a, a => (DayViewLoadResult) null), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reached only if walking the keys fails. Every timeline, including ones
                    // already reported, then gets a null result with that exception.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult) null), e);
                }
            });
        }
    }
}
