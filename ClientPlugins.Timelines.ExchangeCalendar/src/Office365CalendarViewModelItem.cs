/*
 * Holds one calendar's checked state, id, name and color for WPF binding, and raises
 * PropertyChanged only when a setter gets a different value.
 */
using System.ComponentModel;

using static StringResources;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarViewModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        private string _id;
        private string _name;
        private System.Windows.Media.Color _calendarColor;

        /// <summary>
        /// Each setter returns early on an equal value; the event's property name comes from
        /// GetString, and bindings refresh only if it matches the property's name.
        /// </summary>
        public bool IsChecked { get => _isChecked; set { if (_isChecked == value) return; _isChecked = value; OnPropertyChanged(GetString(36526) ); } }

        public string Id { get => _id;  set { if (_id == value) return; _id = value; OnPropertyChanged(GetString(36280) ); } }

        public string Name { get => _name; set { if (_name == value) return; _name = value; OnPropertyChanged(GetString(36349) ); } }

        public System.Windows.Media.Color CalendarColor { get => _calendarColor; set { if (_calendarColor == value) return; _calendarColor = value; OnPropertyChanged(GetString(36107) ); } }

        // Create the OnPropertyChanged method to raise the event  
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName ) );
        }

        /// <summary>
        /// Starting with an empty delegate keeps the event non-null, so OnPropertyChanged can
        /// invoke it without checking.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
