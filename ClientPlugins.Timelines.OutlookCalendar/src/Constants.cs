namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class Constants
    {
        public const string OutlookCalendarTimelineId = OutlookCalendarPlugin.TimelineTypeName;

        // Translation key of the timeline's default title.
        public const string DefaultTitle = "DefaultTitle";
    }
}
