/*
 * Fetches calendar events from GoogleCalendarService and turns each calendar into a Group and each
 * of its events into an Activity. Both are made by the caller's factories. Timed events are
 * clipped to the requested range. All-day events are kept only when they cover the range, and then
 * span it as inactive activities. The result is one flat array across all calendars.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService _googleCalendarService;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarImporter(
            GoogleCalendarService googleCalendarService,
            GlobalAppSettings globalAppSettings)
        {
            _googleCalendarService = googleCalendarService;
            _globalAppSettings = globalAppSettings;
        }

        public Activity[] GetEvents(
            string timelineKey,
            Func<Group> createGroup,
            Func<Activity> createActivity,
            string[] calendarIds,
            DateTime from,
            DateTime to)
        {
            // Result blocks until the service call completes, and a failure surfaces wrapped in an
            // AggregateException.
            return _googleCalendarService
                .GetCalendarEvents(timelineKey, from, to, calendarIds)
                .Result
                .SelectMany(a =>
                {
                    // Read for each calendar from a fresh settings snapshot. The all-day filter
                    // below uses it to get the start dates of from and to.
                    var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

                    var group = createGroup();
                    group.Color = a.Color;
                    group.DisplayName = a.Title;
                    group.DisplayKey = group.DisplayName;
                    group.SourceId = a.Id;

                    // Timed events always pass. An all-day event passes only when its unshifted
                    // start is on or before the shifted start date of from and its unshifted end
                    // is on or after that of to.
                    return a.CalendarEvents
                        .Where(a =>
                            !a.IsAllDay ||
                            (a.StartTime.DateTime.FromUnshiftedDateTime() <= from.AsStartDate((TimeSpan) dayStartShift) &&
                             a.EndTime.DateTime.FromUnshiftedDateTime() >= to.AsStartDate((TimeSpan) dayStartShift)))
                        .Select(a =>
                        {
                            var activity = createActivity();
                            // Prefixing the group's GroupId keeps equal event ids from different
                            // calendars distinct.
                            activity.SourceId = $"{group.GroupId}.{a.Id}";
                            // For example, Summary "Standup" with Location "Room 2" gives "Standup
                            // (Room 2)", and an empty location gives just "Standup".
                            activity.DisplayName = a.Summary + (string.IsNullOrEmpty(a.Location)
                                ? ""
                                : " (" + a.Location + ')');
                            activity.Group = group;
                            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(a.Description);
                            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(a.Description);
                            if (a.IsAllDay)
                            {
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Start becomes the later of from and the event start, and end the
                                // earlier of to and the event end. For example, a range of
                                // 00:00–24:00 and an event of 23:00–01:00 the next day give
                                // 23:00–24:00.
                                activity.StartTime = from;
                                if (from < a.StartTime.DateTime)
                                    activity.StartTime = a.StartTime.DateTime;

                                activity.EndTime = to;
                                if (to > a.EndTime.DateTime)
                                    activity.EndTime = a.EndTime.DateTime;
                            }

                            return activity;
                        });
                })
                .ToArray();
        }
    }
}
