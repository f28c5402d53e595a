/*
 * Code-behind for a wizard view whose only logic is loading its XAML layout through
 * InitializeComponent in the constructor.
 */
using System.Windows;


using Finkit.ManicTime.Client.Main.Views;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddExchangeCalendarSourceTimelineView.xaml
    /// </summary>
    public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
