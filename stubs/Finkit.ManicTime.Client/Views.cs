// Stand-in of the host's views and wizards: the add-timeline wizard page model that the parts derive from,
// the view control that their XAML views derive from, and the message helpers (written to the log here).
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Client.Views
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public Timeline AddedTimeline { get; private set; }

        public void AddTimeline(Timeline timeline) => AddedTimeline = timeline;

        public void UpdateTimeline(Timeline timeline) => EditedTimeline = timeline;
    }

    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public bool IsRefreshing { get; set; }
        public bool ShowCancelButton { get; set; }
        public TState State { get; set; }
        public object WindowHost { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<MessageButtons> CloseRequested;

        public abstract bool IsLastPage { get; }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        protected virtual void OnCancel() => OnCloseRequested(MessageButtons.Cancel);

        protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    using Finkit.ManicTime.Client.Views;

    public class ViewControl : UserControl
    {
    }

    public static class ViewHelper
    {
        public static void ShowError(object windowHost, Exception error)
        {
            if (error != null)
                ApplicationLog.WriteError(error);
        }

        public static void ShowMessage(Window owner, string message, string title, MessageButtons buttons) =>
            ApplicationLog.WriteInfo($"{title}: {message}");
    }
}
