/*
 * Loads Outlook calendar events for the day view on a queued work item, so onLoadComplete runs off
 * the caller's thread. The callback fires once per timeline, each time with a one-entry
 * dictionary. A failure on one timeline is logged and reported with a null result, and the
 * remaining timelines still load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarDayViewLoader : IDayViewLoader
	{
		public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
		{
			_timelineEntityFactory = timelineEntityFactory;
			_globalAppSettings = globalAppSettings;
		}

		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			ThreadHelper.QueueUserWorkItem(delegate
			{
				try
				{
					foreach (var timeline in timelinesWithTimestamps.Keys)
					{
						// Per-timeline guard. Any exception, including a failed cast when the
						// timeline is not an OutlookCalendarTimeline, affects only this timeline,
						// and the loop continues.
						try
						{
							var tl = (OutlookCalendarTimeline)timeline;
							// The result holds the imported events and an empty folder array. The
							// day start shift is read fresh for each timeline.
							onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => new DayViewLoadResult(
								OutlookCalendarImporter.GetEvents(tl.OutlookCalendars, tl.UseCategories, () => _timelineEntityFactory.Create<Group>(tl), () => _timelineEntityFactory.Create<Activity>(tl),
									fromLocalTime, toLocalTime, (TimeSpan)_globalAppSettings.GetSnapshot().GetDayStartShift()),
								new Folder[0], null)), null);
						}
						catch (Exception e)
						{
							ApplicationLog.WriteError(e);
							onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
						}
					}
				}
				catch (Exception e)
				{
					// Reached for errors outside the inner handling, such as onLoadComplete
					// throwing inside the inner catch. Every timeline then gets a null result, so
					// some may be reported twice.
					ApplicationLog.WriteError(e);
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
				}
			});
		}

		private readonly ITimelineEntityFactory _timelineEntityFactory;
		private readonly GlobalAppSettings _globalAppSettings;
	}
}
