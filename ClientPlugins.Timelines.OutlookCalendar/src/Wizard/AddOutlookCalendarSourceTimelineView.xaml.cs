/*
 * Code-behind for the add-calendar wizard view. It only loads its XAML through InitializeComponent
 * and holds no logic of its own.
 */
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Plugins;
using Microsoft.Win32;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddOutlookCalendarSourceTimelineView.xaml
    /// </summary>
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        public AddOutlookCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
