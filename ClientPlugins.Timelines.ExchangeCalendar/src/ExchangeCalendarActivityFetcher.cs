/*
 * For each day from startDate through endDate, fetches the user's calendar events for that day's
 * span from the Office365 calendar service and turns each event into an activity tagged
 * "office365calendar". Each activity's title combines the event title, its duration, its
 * description, an optional configured root prefix and the participant emails. The lowercased title
 * also serves as the group id. Results are produced lazily, one day at a time, with each day's
 * activities sorted by end time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using ManicTime;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Activities;
using Microsoft.Extensions.DependencyInjection;
using ManicTime.Office365Calendar;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Time;
using Timeline = Finkit.ManicTime.Plugins.Timelines.Timeline;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Creates activities for a requested date range by calling the calendar service once per day.
    /// </summary>
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _iIpe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _iIpe = iIpe;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Because this is an iterator, no service call happens until the caller starts
        /// enumerating, and each later day is fetched only as enumeration reaches it.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, Finkit.ManicTime.Shared.ManicTimeGrammar.DefaultNodeBehavior defaultNodeBehavior)
        {
            Group MyGroup() => _timelineEntityFactory.Create<Group>(timeline);
            Activity MyActivity() => _timelineEntityFactory.Create<Activity>(timeline);
            DayStartShift dayStartShift = DayStartShift.PreferNext();

            // Dates are int day values and the loop is inclusive of endDate; DayStartShift decides
            // both the next date and each day's start and end bounds.
            for (int date = startDate; date <= endDate; date = dayStartShift.GetNextDate(date))
            {
                var from = dayStartShift.GetDayStart(date);
                var to = dayStartShift.GetDayEnd(date);

                var resultEvents = _office365CalenderService.ListEventsForDate(_globalAppSettings, _credentials.UserId,
                    _credentials.AuthorizeUrl, _credentials.AccessToken, from.DateTime, to.DateTime, false);
                List<Activity> dayActivities = new List<Activity>();
                foreach (var ev in resultEvents)
                {
                    // For example, Title "Standup" with Duration 15 gives "Standup (15 min)", and
                    // a non-empty description follows after a blank line.
                    string title = ev.Title

                                   + " (" + ev.Duration + " min)";
                    if (ev.Description != "")
                        title += "\n\n" + ev.Description;
                    // IsOrganizer selects at most one of the two prefix branches. With the root
                    // "Proj" and the subject "Proj Alpha", the first four characters are dropped,
                    // giving "] Proj > Alpha", a new line, then " > Standup (15 min)".
                    if (ev.IsOrganizer && _globalAppSettings.AppExchangeCalendarRootActivity != "nodata")
                        title = "] " + _globalAppSettings.AppExchangeCalendarRootActivity + " > "
                                + ev.Subject[_globalAppSettings.AppExchangeCalendarRootActivity.Length..].Trim(' ')
                                + Environment.NewLine + " > " + title;
                    if (!ev.IsOrganizer && _globalAppSettings.AppExchangeCalendarRootInvited != "nodata")
                        title = "] " + _globalAppSettings.AppExchangeCalendarRootInvited + " > "
                                + ev.Subject[_globalAppSettings.AppExchangeCalendarRootInvited.Length..].Trim(' ')
                                + Environment.NewLine + " > " + title;

                    // Emails are joined with "; " and the trailing separator is trimmed. With no
                    // participants, the title still ends with a new line and " > ".
                    var participants = "";
                    foreach (var n in ev.Participants)
                        participants += (n.Email + "; ");
                    title += Environment.NewLine + " > " + participants.TrimEnd(' ', ';');

                    // Events whose full titles differ only by letter case end up in the same
                    // group.
                    dayActivities.Add(MyActivity().WithTags("office365calendar").WithStartTime(new DateTimeOffset(ev.StartTime))
                        .WithEndTime(new DateTimeOffset(ev.EndTime)).WithGroup(MyGroup().WithId(title.ToLower()))
                        .WithTitle(title));

                }

                // Sorting applies within one day only; the days themselves come out in loop order.
                foreach (var activity in dayActivities.OrderBy(a => a.EndTime))
                    yield return activity;
            }
        }
    }
}
