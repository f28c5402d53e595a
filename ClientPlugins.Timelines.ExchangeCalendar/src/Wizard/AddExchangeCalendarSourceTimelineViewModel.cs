/*
 * Connects to Office 365 with the shared credentials, lists the user's calendars and, when the
 * wizard finishes, creates or updates an Exchange calendar timeline with the checked calendars,
 * interval, colour and token data. The constructor sets the defaults for a new timeline. When a
 * timeline is being edited, OnViewLoaded copies its values into the fields and starts a connection
 * test on its own. A test refreshes the token, loads the calendars and re-checks the ones saved
 * before. The save runs on the UI thread from CanMoveToNextPage and depends on CalendarList having
 * been filled by a test. The cancellation source is shared between a running test and OnCancel.
 */
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.CustomColorPicker;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public class AddExchangeCalendarSourceTimelineViewModel
        : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly Office365Authentication authentication;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService calenderService;

        /// <summary>
        /// Set to true only in OnViewLoaded for an edited timeline, and it stays true for later
        /// manual tests. It is passed negated to RefreshTokenSilentlyAsync, so the automatic first
        /// test passes false.
        /// </summary>
        private bool isFirstRequest;
        private DelegateCommand? _testConnectionCommand;
        public DelegateCommand? TestConnectionCommand
        {
            get => _testConnectionCommand;
            set => _testConnectionCommand = value;
        }

        /// <summary>
        /// Holds whole seconds as text. The save checks it with int.TryParse and later parses it
        /// with int.Parse.
        /// </summary>
        private string _updateInterval;
        public string UpdateInterval
        {
            get => _updateInterval;
            set
            {
                if (_updateInterval == value) return;
                _updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (_title == value) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private bool _connectionStatusVisible;
        public bool ConnectionStatusVisible
        {
            get => _connectionStatusVisible;
            set
            {
                if (_connectionStatusVisible == value)
                    return;
                _connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        private bool _isAuthSuccess;
        public bool IsAuthSuccess
        {
            get => _isAuthSuccess;
            set
            {
                if (_isAuthSuccess == value)
                    return;
                _isAuthSuccess = value;
                OnPropertyChanged(nameof(IsAuthSuccess));
            }
        }

        private Exception? _error;
        public Exception? Error
        {
            get => _error;
            set
            {
                if (_error == value)
                    return;
                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        private bool _noCalendarsSelectedMessageVisible;
        public bool NoCalendarsSelectedMessageVisible
        {
            get => _noCalendarsSelectedMessageVisible;
            set
            {
                if (_noCalendarsSelectedMessageVisible == value)
                    return;
                _noCalendarsSelectedMessageVisible = value;
                OnPropertyChanged(nameof(NoCalendarsSelectedMessageVisible));
            }
        }

        private string _connectionErrorHelpTopic;
        public string ConnectionErrorHelpTopic
        {
            get => _connectionErrorHelpTopic;
            set
            {
                if (_connectionErrorHelpTopic == value)
                    return;
                _connectionErrorHelpTopic = value;
                OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
            }
        }

        private bool _calendarListVisible;
        public bool CalendarListVisible
        {
            get => _calendarListVisible;
            set
            {
                if (_calendarListVisible == value)
                    return;
                _calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        /// <summary>
        /// Stays null until a test has loaded the calendars. CreateOrUpdateTimeline dereferences
        /// it, so saving before then throws there, and that method's catch turns this into Error
        /// and a false result.
        /// </summary>
        private Office365CalendarViewModelItem[]? calendarList;
        public Office365CalendarViewModelItem[]? CalendarList
        {
            get => calendarList;
            set
            {
                if (calendarList == value)
                    return;
                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        /// <summary>
        /// timelineFactory may be null. It is only used when no timeline is being edited.
        /// </summary>
        public AddExchangeCalendarSourceTimelineViewModel(
            ITimelineFactory? timelineFactory,
            Office365Credentials credentials,
            Office365Authentication authentication,
            Office365CalendarService office365CalenderService)
        {
            this.timelineFactory = timelineFactory;
            this.credentials = credentials;
            this.authentication = authentication;
            this.calenderService = office365CalenderService;

            Name = Translation.Current[TranslationKeys.ViewInstallAddTimelineAddExchangeCalendarTitle];
            Title = Translation.Current[TranslationKeys.ViewInstallAddTimelineAddExchangeCalendarTitle];
            // New timelines start at 60 seconds.
            UpdateInterval = "60";
            HelpTopic = WebTopics.HelpAddExchangeTimeline;

            IsAuthSuccess = false;

            TestConnectionCommand = new DelegateCommand(OnTestConnection) { CanExecute = true };

            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        [SuppressMessage(
            "Usage",
            "VSTHRD100:Avoid async void methods",
            Justification = "Event Handler")]
        private async void OnTestConnection()
        {
            Error = null;

            ConnectionStatusVisible = false;
            NoCalendarsSelectedMessageVisible = false;

            try
            {
                IsRefreshing = true;
                ShowCancelButton = true;
                // Stored in the field so OnCancel can cancel this request while it is in flight.
                cancellationTokenSource = new CancellationTokenSource();

                await authentication.RefreshTokenSilentlyAsync(!isFirstRequest, cancellationTokenSource.Token)
                                    .ConfigureAwait(false);
                await RetrieveCalendars().ConfigureAwait(false);

                IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                Error = ex;
                ConnectionStatusVisible = true;
                IsAuthSuccess = false;
                ApplicationLog.WriteError(ex);
                CalendarListVisible = false;
                // OnViewLoaded disables the command after starting the automatic test. A failed
                // test re-enables it through the dispatcher, so the user can try again. After a
                // success the command keeps whatever state it had.
                Application.Current.Dispatcher.Invoke(EnableTestConnectionCommand);
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // The field is cleared here but not disposed. OnCancel does the disposing.
                cancellationTokenSource = null;
            }
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // Only an edited timeline prefills the page and triggers an automatic test. A new
            // timeline waits for the user to press the test command.
            if (State.EditedTimeline != null)
            {
                // The cast throws InvalidCastException if the edited timeline is some other type.
                var exchangeCalendarTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;

                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? Translation.Current[TranslationKeys.TimelineWizardTitleName]
                    : State.EditedTimeline.DisplayName;
                // Uses the invariant culture, so 90 seconds becomes "90". A fractional 90.5
                // becomes "90.5", which int.TryParse rejects at save time, and the interval is
                // then reset to "120".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString(
                    System.Globalization.CultureInfo.InvariantCulture);

                // Shared credentials are only replaced when the timeline has a stored token.
                // Otherwise whatever is already set is used.
                if (exchangeCalendarTimeline.AccessToken != null)
                    credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);

                isFirstRequest = true;
                // Not awaited. The line after it runs once the test reaches its first await, or
                // after the test finishes if it completes synchronously.
                OnTestConnection();

                TestConnectionCommand!.CanExecute = false;
            }
        }

        private async Task RetrieveCalendars()
        {
            // For a new timeline the cast of null gives null, and the loop below is skipped.
            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;

            CalendarList = await calenderService.GetCalendarViewModelItems();

            if (exchangeCalendarTimeline != null &&
                exchangeCalendarTimeline.SelectedCalendars != null)
            {
                // Checks items whose Id is among the saved ones. For example, with saved ids a and
                // c and returned calendars a, b and c, only a and c come back checked.
                CalendarList.Each(a =>
                {
                    if (exchangeCalendarTimeline.SelectedCalendars.Contains(a.Id))
                        a.IsChecked = true;
                });
            }

            // Shown only after the list has been assigned. A failed test hides it again in the
            // catch.
            CalendarListVisible = true;
        }

        /// <summary>
        /// Starts on the thread pool, but the work is immediately handed back to the UI thread and
        /// waited on synchronously.
        /// </summary>
        public override Task<bool> CanMoveToNextPage() => Task.Run(OnCanMoveToNextPage);

        private int GetSelectedColor()
        {
            // An edited timeline keeps its existing colour. New ones get the default Outlook
            // bubble RGB combined into one int.
            if (State.EditedTimeline != null)
                return ((ExchangeCalendarTimeline)State.EditedTimeline).Color;

            return ColorHelper.RgbValuesToColor(
                CustomColorPickerWindow.OutlookDefaultBubbleRed,
                CustomColorPickerWindow.OutlookDefaultBubbleGreen,
                CustomColorPickerWindow.OutlookDefaultBubbleBlue);
        }

        private bool OnCanMoveToNextPage()
            => Application.Current.Dispatcher.Invoke(SaveTimelineOnUiThread);

        private bool SaveTimelineOnUiThread()
        {
            // Any text that is not an int is replaced with "120". For example, "abc" becomes
            // "120", which means 120 seconds.
            if (!int.TryParse(UpdateInterval, out var result) ||
                string.IsNullOrEmpty(UpdateInterval))
            {
                UpdateInterval = "120";
            }

            if (CreateOrUpdateTimeline())
                return true;

            // Once the empty-selection message is showing, the connection status stays hidden. Any
            // other failure shows it.
            ConnectionStatusVisible = !NoCalendarsSelectedMessageVisible;

            return false;
        }

        /// <summary>
        /// Returns true only after the timeline has been handed to State. Any exception marks
        /// authentication as failed, stores it in Error and returns false, which keeps the wizard
        /// on this page.
        /// </summary>
        private bool CreateOrUpdateTimeline()
        {
            try
            {
                // A new timeline comes from the factory, with the Exchange type name passed as
                // both arguments. An edited one is changed in place.
                var exchangeTimeline = State.EditedTimeline == null
                    ? (ExchangeCalendarTimeline)timelineFactory!.Create(
                        TimelineTypeNames.Exchange,
                        TimelineTypeNames.Exchange)
                    : (ExchangeCalendarTimeline)State.EditedTimeline;

                exchangeTimeline.SourceTypeName = TimelineTypeNames.Exchange;

                exchangeTimeline.DisplayName = string.IsNullOrEmpty(Title)
                    ? Translation.Current[TranslationKeys.TimelineWizardTitleName]
                    : Title;

                // int.Parse is reached only after SaveTimelineOnUiThread has made the text
                // parseable. For example, "60" becomes TimeSpan.FromSeconds(60).
                exchangeTimeline.UpdateInterval = TimeSpan.FromSeconds(
                    string.IsNullOrEmpty(UpdateInterval)
                        ? 120
                        : int.Parse(UpdateInterval));

                // Both delta entries are removed on every save, for new and edited timelines
                // alike. TryRemove with a discard does nothing when a key is absent.
                exchangeTimeline.Properties.TryRemove(
                    ExchangeCalendarTimeline.DeltaTokenKey,
                    out _);
                exchangeTimeline.Properties.TryRemove(
                    ExchangeCalendarTimeline.DeltaTokenLinkKey,
                    out _);
                // Token data is copied from the shared credentials as they stand at save time, so
                // the last successful test decides what gets stored.
                exchangeTimeline.AccessToken = credentials.AccessToken;
                exchangeTimeline.Color = GetSelectedColor();
                exchangeTimeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(
                    credentials.ValidUntilUtc);
                exchangeTimeline.SerializedTokenCacheFormat = credentials.SerializedTokenCacheFormat;

                if (credentials.SerializedTokenCache != null)
                {
                    // Each element of the token cache is cast to int into a new array. The
                    // property is left unchanged when the cache is null.
                    exchangeTimeline.SerializedTokenCache = credentials
                                                           .SerializedTokenCache
                                                           .Select(a => (int)a)
                                                           .ToArray();
                }

                exchangeTimeline.SourceAddress = "";

                var calendars = CalendarList!
                               .Where(a => a.IsChecked)
                               .ToArray();

                // This returns before State is touched. An edited timeline's properties above have
                // already been overwritten in place by this point.
                if (!calendars.Any())
                {
                    ViewHelper.ShowMessage(
                        Application.Current.MainWindow,
                        Translation.Current[TranslationKeys.ViewExchangeExchangeCalendarTimelineCalendarsEmptyListError],
                        Translation.Current[TranslationKeys.TimelineWizardTitleName],
                        MessageButtons.Ok);

                    NoCalendarsSelectedMessageVisible = true;

                    return false;
                }
                else
                {
                    NoCalendarsSelectedMessageVisible = false;
                }

                exchangeTimeline.SelectedCalendars = calendars.Select(a => a.Id).ToArray();

                // The same null check that picked create or edit above now picks AddTimeline or
                // UpdateTimeline.
                if (State.EditedTimeline == null)
                {
                    State.AddTimeline(exchangeTimeline);
                }
                else
                {
                    State.UpdateTimeline(exchangeTimeline);
                }

                return true;
            }
            catch (Exception exception)
            {
                IsAuthSuccess = false;
                Error = exception;

                return false;
            }
        }

        /// <summary>
        /// There is no following page, so this page is the one that finishes the wizard.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState>? GetNextPage()
            => null;

        public override bool IsLastPage => true;

        /// <summary>
        /// Not null only while a test is running.
        /// </summary>
        private CancellationTokenSource? cancellationTokenSource;

        protected override void OnCancel()
        {
            // Acts only while a test is in flight. It cancels that request, disposes the source
            // and closes the wizard with Cancel. With no test running, this override does nothing.
            if (cancellationTokenSource is { } source)
            {
                source.Cancel();
                source.Dispose();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        /// <summary>
        /// The assignment expression returns true, which lets it serve as the Func&lt;bool&gt;
        /// passed to Dispatcher.Invoke.
        /// </summary>
        private bool EnableTestConnectionCommand()
            => TestConnectionCommand!.CanExecute = true;
    }
}
