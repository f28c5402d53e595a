/*
 * Keeps the timeline's chosen calendars and its category flag in the base Timeline property bag
 * under string keys, so they are stored with the timeline's other properties.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars { 
            get {
                List<OutlookCalendar> outlookCalendars = base.GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars");
                if(outlookCalendars == null)
                {
                    // When no list is stored yet, an empty one is created and written back through
                    // the setter. Items later added to the returned list are then kept in the
                    // property bag.
                    return OutlookCalendars = new List<OutlookCalendar>();
                }
                return outlookCalendars;
            }
            set { Properties["OutlookCalendars"] = value; } }

        public bool UseCategories
        {
            get
            {
                bool? useCategories = base.GetPropertyValueOrDefault<bool?>("UseCategories");
                if (useCategories != null)
                {
                    return (bool)useCategories;
                }
                // A missing value defaults to false and is stored, so later reads find it.
                return UseCategories = false;
            }
            set { Properties["UseCategories"] = value; }
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
