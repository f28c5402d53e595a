/*
 * Provides the single wizard page that adds or edits a Google Calendar timeline. For a new
 * timeline, the authorize command gets a credential stored under a freshly generated timeline key.
 * It then fetches that account's calendars so the user can tick the ones to show. For an existing
 * timeline, the list is loaded on view load with the timeline's stored key, and its saved
 * calendars come pre-ticked. Moving past the page builds or updates the timeline on the UI
 * dispatcher, which requires at least one ticked calendar.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using ClientPlugins.Timelines.GoogleCalendar.Properties;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly GoogleCalendarService googleCalendarService;
        /// <summary>
        /// Generated once per view model and used both to request credentials and as a new
        /// timeline's key, so the stored credential and the created timeline refer to the same key.
        /// </summary>
        private readonly string timelineKey = Guid.NewGuid().ToString();

        private DelegateCommand authorizeCommand;
        private string title;
        private bool connectionStatusVisible;
        private Exception error;
        private GoogleCalendarListItem[] calendarList;
        private bool calendarListVisible;
        private string connectionErrorHelpTopic;
        private Google.Apis.Auth.OAuth2.UserCredential userCredential;
        /// <summary>
        /// Non-null only while an authorization is running, which is how OnCancel tells whether
        /// there is anything to cancel.
        /// </summary>
        private CancellationTokenSource tokenSource;

        public DelegateCommand AuthorizeCommand
        {
            get { return authorizeCommand; }
            private set { authorizeCommand = value; }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title == value) return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get
            {
                return connectionStatusVisible;
            }
            set
            {
                if (connectionStatusVisible == value) return;
                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
                // ConnectionSuccessful is derived rather than stored, so its change is raised
                // alongside.
                OnPropertyChanged(nameof(ConnectionSuccessful));
            }
        }

        public Exception Error
        {
            get { return error; }
            set
            {
                if (error == value) return;
                error = value;
                // Any newly assigned value is passed straight to ViewHelper.ShowError, and
                // ConnectionSuccessful is re-raised because it depends on Error.
                ViewHelper.ShowError(WindowHost, error);
                OnPropertyChanged(nameof(ConnectionSuccessful));
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get
            {
                return calendarList;
            }
            set
            {
                if (calendarList == value) return;
                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public bool CalendarListVisible
        {
            get
            {
                return calendarListVisible;
            }
            set
            {
                if (calendarListVisible == value) return;
                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        public string ConnectionErrorHelpTopic
        {
            get { return connectionErrorHelpTopic; }
            set
            {
                if (connectionErrorHelpTopic == value) return;
                connectionErrorHelpTopic = value;
                OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
            }
        }

        /// <summary>
        /// True only with an edited timeline or a credential, and no error; for example, a new
        /// timeline whose authorization was cancelled has no credential, so this is false.
        /// </summary>
        public bool ConnectionSuccessful { get { return State.EditedTimeline != null || userCredential != null ? Error == null : false; } }

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;

            Name = Translation.Current["TimelineTypeGoogle"];
            Title = Translation.Current["TimelineTypeGoogle"];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;

            AuthorizeCommand = new DelegateCommand(AuthorizeCommand_Execute);
            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // Editing needs no authorization: the calendar list is fetched with the existing
            // timeline's key.
            if (State.EditedTimeline != null)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["17.20"] : State.EditedTimeline.DisplayName;
                try
                {
                    await UpdateCalendarList();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
            }

            // Authorization is offered only when creating a timeline.
            AuthorizeCommand.CanExecute = State.EditedTimeline == null;
        }

        private async void AuthorizeCommand_Execute()
        {
            // Clears the backing field directly, so no error dialog or notification fires here;
            // ConnectionSuccessful is re-raised at the end of this method instead.
            error = null;
            try
            {
                IsRefreshing = true;
                ShowCancelButton = true;

                tokenSource = new CancellationTokenSource();

                await Authorize(tokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // The user cancelled the authorization, don't need to do anything
            }
            catch (Exception ex)
            {
                // A failed authorization leaves no credential, so ConnectionSuccessful turns
                // false.
                userCredential = null;
                Error = ex;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                tokenSource = null;
            }

            // Runs even after a cancel or failure, and any exception from fetching the list
            // replaces the error shown.
            try
            {
                await UpdateCalendarList();
            }
            catch (Exception ex)
            {
                Error = ex;
            }

            // Raised explicitly because userCredential has no change notification of its own.
            OnPropertyChanged(nameof(ConnectionSuccessful));
            ConnectionStatusVisible = true;
        }

        private async Task<bool> Authorize(CancellationToken cancellationToken)
        {
            userCredential = await googleCalendarService.GetCredentialsAsync(timelineKey, cancellationToken);

            // The caller ignores this result and reads userCredential instead.
            return userCredential != null;
        }

        private bool AddOrUpdateTimeline()
        {
            // Hides the status while validating; it is shown again only if no calendar is ticked.
            ConnectionStatusVisible = false;

            GoogleCalendarTimeline timeline;

            if (State.EditedTimeline == null)
            {
                // A new timeline cannot be created without a credential, so the wizard stays on
                // this page.
                if (userCredential == null)
                    return false;

                timeline = (GoogleCalendarTimeline) timelineFactory.Create(GoogleCalendarPlugin.TimelineTypeName, "T");
                timeline.TimelineKey = timelineKey;
                timeline.SourceAddress = "";
                timeline.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
            }
            else
            {
                timeline = (GoogleCalendarTimeline)State.EditedTimeline;
            }

            timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["374"] : Title;
            timeline.UpdateInterval = TimeSpan.FromMinutes(4);

            // A null list counts as empty, so never having loaded calendars fails the same way as
            // ticking none.
            GoogleCalendarListItem[] list = CalendarList?.Where(x => x.IsChecked).ToArray() ?? new GoogleCalendarListItem[0];
            if (!list.Any())
            {
                Error = new ArgumentException("375");
                ConnectionStatusVisible = true;
                return false;
            }

            // Only the ids of ticked calendars are saved.
            timeline.CalendarsToShow = list.Select(x => x.Id).ToArray();

            if (State.EditedTimeline == null)
            {
                State.AddTimeline(timeline);
            }
            else
            {
                State.UpdateTimeline(timeline);
            }

            return true;
        }

        private bool AddOrUpdateTimelineOnDispatcher()
        {
            // Runs on the UI thread because it sets bound properties and may show an error dialog;
            // Invoke blocks the calling thread until it finishes and hands back its result.
            return Application.Current.Dispatcher.Invoke<bool>(AddOrUpdateTimeline);
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // The only page, which matches IsLastPage returning true.
            return null;
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // Dispatches from a thread-pool task, so awaiting here frees the UI thread for the
            // Invoke instead of blocking it.
            return await Task.Factory.StartNew(AddOrUpdateTimelineOnDispatcher);
        }

        public override bool IsLastPage
        {
            get { return true; }
        }

        protected override void OnCancel()
        {
            // Acts only while authorization is running; cancelling makes the pending call throw
            // OperationCanceledException, which AuthorizeCommand_Execute swallows before its
            // finally clears the field.
            if (tokenSource != null)
            {
                tokenSource.Cancel();
                tokenSource.Dispose();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        private async Task UpdateCalendarList()
        {
            // A new timeline reads calendars under the generated key, and an edited one under its
            // stored key.
            CalendarList = State.EditedTimeline == null ? 
                await googleCalendarService.GetCalendarList(timelineKey) : 
                await googleCalendarService.GetCalendarList(((GoogleCalendarTimeline)State.EditedTimeline).TimelineKey);

            // Pre-ticks previously saved calendars; with CalendarsToShow {"a"} and a fetched list
            // of a and b, a is ticked and b keeps whatever state the service returned.
            if(State.EditedTimeline != null && ((GoogleCalendarTimeline)State.EditedTimeline).CalendarsToShow != null)
            {
                CalendarList.Each(x =>
                {
                    if (((GoogleCalendarTimeline)State.EditedTimeline).CalendarsToShow.Contains(x.Id))
                        x.IsChecked = true;
                });
            }

            // Reached only after a successful fetch; an exception above leaves the list hidden.
            CalendarListVisible = true;
        }
    }
}
