/*
 * Pairs one Outlook calendar folder with a checked flag for the wizard's selection list. It raises
 * PropertyChanged when either value changes, so bound controls update.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        bool isChecked;

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // Returns early on an equal value, so setting the same value raises no
                // notification.
                if (isChecked == value)
                    return;

                isChecked = value;
                OnPropertyChanged();

            }
        }

        OutlookCalendarFolder outlookCalendarFolder;

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get { return outlookCalendarFolder; }
            set
            {
                if (outlookCalendarFolder == value)
                    return;

                outlookCalendarFolder = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the name of the calling property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts with an empty delegate, so the event can be raised without a null check when
        /// nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
