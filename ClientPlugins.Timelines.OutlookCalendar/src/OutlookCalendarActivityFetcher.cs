/*
 * Lazily yields Outlook calendar events for a range of local dates. It walks from the last day
 * back to the first, and within each day from the latest end time to the earliest, so the stream
 * runs newest first. Each day is imported separately, bounded by the global day start shift.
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
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.DayStartShifting;
using static Finkit.ManicTime.Common.WindowsDayStartShiftHelper;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarActivityFetcher : IActivityFetcher
	{
		public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
		{
			_timelineEntityFactory = timelineEntityFactory;
			_globalAppSettings = globalAppSettings;
		}

		public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
		{
			// Read once when enumeration begins, so every day in this pass uses the same shift for
			// its bounds and for the importer.
			var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
			// Counts down from endDate to startDate. If startDate is after endDate, nothing is
			// yielded.
			for (var localDate = endDate; localDate >= startDate; localDate--)
			{
				var tl = (OutlookCalendarTimeline)timeline;
				var activities = OutlookCalendarImporter.GetEvents(tl.OutlookCalendars, tl.UseCategories, () => _timelineEntityFactory.Create<Group>(tl), () => _timelineEntityFactory.Create<Activity>(tl),
					localDate.AsStartDateTime((TimeSpan)dayStartShift), localDate.AsEndDateTime((TimeSpan)dayStartShift), (TimeSpan)dayStartShift);

				// Sorting is per day only. The outer countdown is what keeps whole days in
				// descending order.
				foreach (var activity in activities.OrderByDescending(a => a.EndTime))
					yield return activity;
			}
		}

		private readonly ITimelineEntityFactory _timelineEntityFactory;
		private readonly GlobalAppSettings _globalAppSettings;
	}
}
