using System.Windows;

using Finkit.ManicTime.Shared.Query;
using Finkit.ManicTime.Shared.Triggers;

using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Shared.ManicTimeServices;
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
