/*
 * Turns calendar items fetched for a timeline into ManicTime activities, each one assigned to a
 * calendar group. GetEvents picks the source. A stored password and email go to the legacy
 * Exchange service and then GetLegacyActivities. An access token goes to the Office 365 service
 * and then GetOffice365Activities. With neither, it throws. Both builders get new activities and
 * groups from delegates the caller supplies, fill in name, descriptions, times and group, and keep
 * all-day items only when they start at the shifted from time.
 */
using Exchange365WS;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Groups;
using ManicTime.Office365Calendar.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar {
    public static class ExchangeCalendarImporter {

        /// <summary>
        /// Both fetches widen the from..to window by day offsets read from EmbeddedDataReader, but
        /// the builders receive the original from and to, which they use for filtering, clamping
        /// and all-day spans.
        /// </summary>
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalenderService, Func<string, string> decryptPassword, TimeSpan dayStartShift) {
            // The legacy path wins when both the password and email properties exist, even if the
            // timeline also holds an access token.
            if (timeline.Properties.TryGetValue(StringResources.GetString(36382), out var password) &&
                timeline.Properties.TryGetValue(StringResources.GetString(36055), out var emailAddress)) {

                // The password is decrypted by the caller's delegate only at the moment of the
                // call, and the result is materialized with ToArray before the activities are
                // built.
                var legacyItems = ExchangeCalendarService.GetCalendarItems((string)emailAddress, decryptPassword((string)password), from.AddDays(EmbeddedDataReader.GetDouble(0)), to.AddDays(EmbeddedDataReader.GetDouble(1)));

                return GetLegacyActivities(getNewActivity, getNewGroup, legacyItems.ToArray(), from, to, dayStartShift);
            }

            if (timeline.AccessToken != null) {
                // Result blocks until both the calendar sequence and the mailbox time zone lookup
                // have finished, so the builder only ever sees complete data.
                var calendarItems = office365CalenderService.GetSelectedCalendarsWithItems(from.AddDays(EmbeddedDataReader.GetDouble(0)), to.AddDays(EmbeddedDataReader.GetDouble(1)), timeline).ToArrayAsync().Result;
                var office365TimeZone = office365CalenderService.GetTimezoneSetting(timeline).Result;

                // A null or empty SelectedCalendars switches to single-group mode, where items
                // from every returned calendar get the same calendarless group identity.
                return GetOffice365Activities(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift, office365TimeZone, timeline.SelectedCalendars.IsNullOrEmpty());
            }

            // Reached when the timeline has neither both legacy properties nor an access token.
            throw new Exception("o365upg_may_2025_relogin_required_message");
        }

        /// <summary>
        /// The mailbox time zone id is resolved with FindSystemTimeZoneById, which throws
        /// TimeZoneNotFoundException when the system does not know the id.
        /// </summary>
        private static Activity[] GetOffice365Activities(Func<Activity> getNewActivity, Func<Group> getNewCalendarGroup, CalendarWithItems[] items, DateTime from, DateTime to, TimeSpan dayStartShift, Office365TimeZone timeZone, bool singleGroupMode) {
            var currentTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZone.TimeZone);
            var activities = new List<Activity>();

            foreach (var item in items) {
                // A new group object is created for each calendar, even in single-group mode.
                // There all of them carry the same name, key, color and SourceId.
                var calendarGroup = singleGroupMode ? getNewCalendarGroup().AsCalendarlessGroup() : getNewCalendarGroup().AsCalendarGroup(item.CalendarData.Name, item.CalendarData.Color);
                var calendarItems = item.Items;

                foreach (var office365CalendarItem in calendarItems) {
                    // An all-day item is kept only when its start DateTime equals from shifted by
                    // dayStartShift. Other all-day items in the widened fetch window are dropped.
                    if (office365CalendarItem.IsAllDay && from.GetShiftedTime(dayStartShift) != office365CalendarItem.Start.DateTime) {
                        continue;
                    }

                    // GetTimes gets the shifted bounds and the mailbox time zone. A null result
                    // means the item has no usable span in that range.
                    var itemStartEnd = CalendarItemService.GetTimes(office365CalendarItem, currentTimeZone, from.GetShiftedTime(dayStartShift), to.GetShiftedTime(dayStartShift));

                    // All-day items continue even with a null span, because their times are taken
                    // from from and to further down.
                    if (office365CalendarItem.IsAllDay == false && itemStartEnd == null) {
                        continue;
                    }
                    
                    var newActivity = getNewActivity();

                    newActivity.SourceId = office365CalendarItem.Id;

                    // Example: subject "Standup", location "Room 1" and categories Blue and Red
                    // give "Standup (Room 1) [Blue, Red]". An empty location or category list adds
                    // nothing.
                    newActivity.DisplayName = office365CalendarItem.Subject +
                                              (string.IsNullOrEmpty(office365CalendarItem.Location?.DisplayName) ? "" : $" ({office365CalendarItem.Location.DisplayName})") +
                                              (office365CalendarItem.Categories == null || office365CalendarItem.Categories.Count <= 0 ? "" : $" [{string.Join(", ", office365CalendarItem.Categories)}]");

                    var itemSubject = office365CalendarItem.Subject;
                    // Both descriptions are derived from the composed display name together with
                    // the raw subject.
                    newActivity.TooltipDescription = newActivity.DisplayName.GetPluginTooltipDescription(itemSubject);
                    newActivity.DetailsDescription = newActivity.DisplayName.GetPluginDetailsDescription(itemSubject);

                    // An all-day item covers the whole requested range and is marked inactive.
                    if (office365CalendarItem.IsAllDay) {
                        newActivity.StartTime = from;
                        newActivity.EndTime = to;
                        newActivity.IsActive = false;
                    } else {
                        newActivity.StartTime = itemStartEnd.StartTime;
                        newActivity.EndTime = itemStartEnd.EndTime;
                    }

                    newActivity.Group = calendarGroup;

                    activities.Add(newActivity);
                }
            }

            return activities.ToArray();
        }

        /// <summary>
        /// The same resource string serves as name, key and SourceId, with a color taken from
        /// embedded data, so every call yields an equivalent group.
        /// </summary>
        private static Group AsCalendarlessGroup( this Group newGroup) {
            newGroup.DisplayName = StringResources.GetString(35629);
            newGroup.DisplayKey = newGroup.DisplayName;
            newGroup.Color = ColorHelper.RgbValuesToColor(
                (byte)EmbeddedDataReader.GetInt(4),
                (byte)EmbeddedDataReader.GetInt(5),
                (byte)EmbeddedDataReader.GetInt(6));
            newGroup.SourceId = StringResources.GetString(35629);
            return newGroup;
        }

        /// <summary>
        /// The calendar name is both the key and the SourceId, so two calendars with the same name
        /// share an identity. A null color falls back to the same embedded RGB values that the
        /// calendarless group uses.
        /// </summary>
        private static Group AsCalendarGroup(this Group newGroup, string name, string color) {
            newGroup.DisplayName = name;
            newGroup.DisplayKey = newGroup.DisplayName;
            newGroup.Color = color != null ? ColorHelper.ToRgb(color) : ColorHelper.RgbValuesToColor(
                (byte)EmbeddedDataReader.GetInt(4),
                (byte)EmbeddedDataReader.GetInt(5),
                (byte)EmbeddedDataReader.GetInt(6));
            newGroup.SourceId = name;
            return newGroup;
        }

        /// <summary>
        /// Unlike the Office 365 path, one group is created per call and shared by all items. Times
        /// are converted with ToLocalTime instead of a mailbox time zone.
        /// </summary>
        private static Activity[] GetLegacyActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItemType[] items, DateTime from, DateTime to, TimeSpan dayStartShift) {
            var result = new List<Activity>();

            var calendarGroup = getNewGroup();
            calendarGroup.DisplayName = StringResources.GetString(35674);
            calendarGroup.DisplayKey = calendarGroup.DisplayName;
            calendarGroup.Color = ColorHelper.RgbValuesToColor((byte)EmbeddedDataReader.GetInt(4), (byte)EmbeddedDataReader.GetInt(5), (byte)EmbeddedDataReader.GetInt(6));
            calendarGroup.SourceId = StringResources.GetString(35674);

            foreach (var item in items) {
                // This is the all-day filter of the Office 365 path, but it compares against the
                // item start converted to local time.
                if (item.IsAllDayEvent && from.GetShiftedTime(dayStartShift) != item.Start.ToLocalTime()) {
                    continue;
                }

                var newActivity = getNewActivity();
                newActivity.SourceId = item.ItemId.Id;

                newActivity.DisplayName = item.Subject +
                                          (string.IsNullOrEmpty(item.Location) ? "" : $" ({item.Location})") +
                                          (item.Categories == null || item.Categories.Length <= 0 ? "" : $" [{string.Join(", ", item.Categories)}]");

                var subject = item.Subject;
                newActivity.TooltipDescription = newActivity.DisplayName.GetPluginTooltipDescription(subject);
                newActivity.DetailsDescription = newActivity.DisplayName.GetPluginDetailsDescription(subject);

                if (item.IsAllDayEvent) {
                    newActivity.StartTime = from;
                    newActivity.EndTime = to;
                    newActivity.IsActive = false;
                } else {
                    // The span is clamped to from..to. For example, from 08:00, to 17:00 and an
                    // item running 07:30 to 09:00 give 08:00 to 09:00.
                    newActivity.StartTime = from > item.Start.ToLocalTime() ? from : item.Start.ToLocalTime();
                    newActivity.EndTime = to >= item.End.ToLocalTime() ? item.End.ToLocalTime() : to;
                }
                    
                newActivity.Group = calendarGroup;

                result.Add(newActivity);
            }
            return result.ToArray();
        }
    }
}
