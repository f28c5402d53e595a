using System;
using Finkit.ManicTime.Plugins.Timelines;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Finkit.ManicTime.Plugins.Timelines.Timeline
    {
        public List<ClientPlugins.Timelines.OutlookCalendar.OutlookCalendar> OutlookCalendars { 
            get {
                List<ClientPlugins.Timelines.OutlookCalendar.OutlookCalendar> outlookCalendars = base.GetPropertyValueOrDefault<List<ClientPlugins.Timelines.OutlookCalendar.OutlookCalendar>>("OutlookCalendars");
                if(outlookCalendars == null)
                {
                    return OutlookCalendars = new List<ClientPlugins.Timelines.OutlookCalendar.OutlookCalendar>();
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
                return UseCategories = false;
            }
            set { Properties["UseCategories"] = value; }
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Finkit.ManicTime.Plugins.Timelines.Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
