using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.DataTypes;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Microsoft.Win32;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarPlugin
    {

        private const string DisplayNameKey = "ManicTime.Plugin.OutlookCalendar.Name";
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";
    }
}
