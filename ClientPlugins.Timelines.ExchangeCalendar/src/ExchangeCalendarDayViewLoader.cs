/*
 * Loads the Day view's calendar activities on a thread-pool worker for a local time range. For
 * each requested timeline it fetches events between fromLocalTime and toLocalTime and builds
 * titled activities in the same format as the fetcher. It then reports that timeline alone through
 * onLoadComplete. The timestamp values in the dictionary are not read. The callback therefore runs
 * once per timeline on the worker thread. If any exception occurs, the remaining timelines are
 * skipped, and one last callback reports every selected timeline with a null result together with
 * the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using ManicTime;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Activities;
using Timeline = Finkit.ManicTime.Plugins.Timelines.Timeline;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Plugins;
using Microsoft.Extensions.DependencyInjection;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Serves Day view loads; unlike the fetcher, it queries the whole requested range in one call
    /// rather than day by day.
    /// </summary>
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _iIpe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _iIpe = iIpe;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Returns as soon as the work is queued; all results arrive later through onLoadComplete.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                // The error result for every timeline is null.
                DayViewLoadResult CreateErrorResult(Timeline a) => null;

                // The keys are copied up front so that the catch block can report the same set of
                // timelines that the loop walks.
                Timeline[] selectedTimelines = timelinesWithTimestamps.Keys.ToArray();

                try
                {
                    foreach (var selectedTimeline in selectedTimelines)
                    {
                        List<Activity> timelineActivities = new List<Activity>();
                        Group MyGroup() => _timelineEntityFactory.Create<Group>(selectedTimeline);
                        Activity MyActivity() => _timelineEntityFactory.Create<Activity>(selectedTimeline);

                        // The range passed in does not depend on the timeline, so with two
                        // selected timelines the service is called twice with identical arguments.
                        var resultEvents = _office365CalenderService.ListEventsForDate(_globalAppSettings, _credentials.UserId,
                    _credentials.AuthorizeUrl, _credentials.AccessToken, fromLocalTime, toLocalTime, false);
                        foreach (var ev in resultEvents)
                        {
                            // For example, "Review" with Duration 30 gives "Review (30 min)"; a
                            // non-empty description is added after a blank line.
                            string title = ev.Title

                            + " (" + ev.Duration + " min)";
                            if (ev.Description != "")
                                title += "\n\n"+ev.Description;
                            // When the organizer root is set to anything other than "nodata", that
                            // root's length of characters is removed from the start of the
                            // subject. The remainder is trimmed of spaces and placed between the
                            // root and the plain title.
                            if(ev.IsOrganizer && _globalAppSettings.AppExchangeCalendarRootActivity!="nodata")
                                title = "] "+ _globalAppSettings.AppExchangeCalendarRootActivity + " > "
                                        + ev.Subject[_globalAppSettings.AppExchangeCalendarRootActivity.Length..].Trim(' ')+Environment.NewLine+" > "
                                        + title;
                            // The invited-event counterpart uses its own root setting; since
                            // IsOrganizer decides, at most one of these two branches applies.
                            if(!ev.IsOrganizer && _globalAppSettings.AppExchangeCalendarRootInvited!="nodata")
                                title = "] "+ _globalAppSettings.AppExchangeCalendarRootInvited + " > "
                                    +ev.Subject[_globalAppSettings.AppExchangeCalendarRootInvited.Length..].Trim(' ') + Environment.NewLine + " > "
                                    + title;

                            // If there are no participants, the title still gains a new line and "
                            // > " at the end.
                            var participants = "";
                            foreach (var n in ev.Participants)
                                participants += (n.Email + "; ");
                            title += Environment.NewLine + " > " + participants.TrimEnd(' ', ';');

                            // Using the lowercased full title as the group id puts events with
                            // matching text in one group.
                            timelineActivities.Add(MyActivity().WithTags("office365calendar").WithStartTime(new DateTimeOffset(ev.StartTime))
                                .WithEndTime(new DateTimeOffset(ev.EndTime)).WithGroup(MyGroup().WithId(title.ToLower()))
                                .WithTitle(title));

                        }

                        // Unlike the fetcher, activities here stay in the order the service
                        // returned them, and each result carries no folders.
                        Activity[] activities = timelineActivities.ToArray();
                        Dictionary<Timeline, DayViewLoadResult> results =
                            new[] { selectedTimeline }.ToDictionary(a => a,
                                a => new DayViewLoadResult(activities, new Folder[] { }, null));
                        // Each callback holds a single-entry dictionary, so a caller sees one call
                        // per selected timeline.
                        onLoadComplete(results, null);
                    }
                }
                catch (Exception ex)
                {
                    // Timelines that were already reported as successful also appear in this
                    // dictionary, each with a null result.
                    onLoadComplete(selectedTimelines.ToDictionary(a => a, CreateErrorResult), ex);
                }


            });


        }


    }
}
