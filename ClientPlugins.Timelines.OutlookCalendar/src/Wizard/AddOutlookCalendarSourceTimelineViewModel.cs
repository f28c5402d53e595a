/*
 * A wizard page where the user picks Outlook calendar folders, a title, an update interval in
 * seconds and whether categories are used, and the page then creates or updates an Outlook
 * calendar timeline in the shared wizard state. OnViewLoaded fills the folder list from
 * OutlookCalendarImporter. It checks a lone folder, or the folders already stored in the edited
 * timeline, and copies that timeline's values into the bound properties. CanMoveToNextPage runs on
 * the UI dispatcher. It fixes a bad interval, builds the timeline, imports events for the current
 * date, and then adds the timeline to State or updates it there. It is always the last page.
 */
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.CustomColorPicker;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AppSettings = Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
    	/// <summary>
    	/// Creates a new timeline when State has none being edited; the entity factory below
    	/// creates groups and activities tied to that timeline.
    	/// </summary>
    	private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        /// <summary>
        /// Supplies the day-start shift passed to the event import.
        /// </summary>
        private readonly AppSettings.GlobalAppSettings globalAppSettings;

        /// <summary>
        /// The interval is kept as text for binding and is parsed to seconds only when the timeline
        /// is built.
        /// </summary>
        private string updateInterval;
        private string title;
        private List<OutlookCalendarModelItem> outlookCalendars;
    	/// <summary>
    	/// Set to true whenever the import step fails, so the view can show the failure.
    	/// </summary>
    	private bool connectionStatusVisible;
        /// <summary>
        /// Holds the exception caught during import; a failure from having no checked calendars
        /// leaves it unchanged.
        /// </summary>
        private Exception error;
        private bool useCategories;

        public string UpdateInterval
        {
            get => updateInterval;
            set
            {
                // The equality guard stops redundant change notifications when the view writes
                // back the same value.
                if(updateInterval == value) return;
                updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title == value) return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get => outlookCalendars;
            set
            {
                if (outlookCalendars == value) return;
                outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value) return;
                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                if (error == value) return;
                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// This computed property raises no change event of its own, and the OutlookCalendars
        /// setter doesn't raise one for it, so OnViewLoaded raises it by hand after the list is
        /// filled.
        /// </summary>
        public bool MultipleCalendars => OutlookCalendars != null ? OutlookCalendars.Count > 1 : false;

        public bool UseCategories
        {
            get => useCategories;
            set
            {
                if (useCategories == value) return;
                useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            AppSettings.GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;

        	Name = Translation.Current["Add source from Outlook Calendar"];
        	Title = Translation.Current["Add source from Outlook Calendar"];
        	// Ten seconds is also the fallback used when the entered interval is empty or not a
        	// whole number.
        	UpdateInterval = "10";

        	HelpTopic = WebTopics.HelpAddOutlookTimeline;

            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            try
            {
                // If listing the folders throws, the error is shown and the wizard closes with
                // Cancel; the return skips all later code, which would read the list.
                this.OutlookCalendars = OutlookCalendarImporter
                    .GetAllCalendarFolders()
                    .Select(f => new OutlookCalendarModelItem { OutlookCalendarFolder = f })
                    .ToList();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(WindowHost, ex);
                OnCloseRequested(MessageButtons.Cancel);
                return;
            }

            // A single folder is checked for the user, so the page can go on without a choice.
            if (this.OutlookCalendars.Count == 1)
            {
                OutlookCalendars[0].IsChecked = true;
            }

            if (State.EditedTimeline != null)
            {
                // Folders are matched to the edited timeline's stored calendars by folder Id; this
                // assumes the edited timeline is an OutlookCalendarTimeline.
                OutlookCalendars.Where(a => ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars
                    .Any(b => b.OutlookCalendarId == a.OutlookCalendarFolder.Id)).Each(a => a.IsChecked = true);
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["DefaultTitle"] : State.EditedTimeline.DisplayName;
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
            }

            OnPropertyChanged(nameof(MultipleCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Task.Run only supplies the Task; the body is marshalled back through the dispatcher,
            // so bound properties are read and set on the UI thread.
            return Task.Run(() =>
            {
                return Application.Current.Dispatcher.Invoke(() =>
                {
                    // A value such as "abc" is reset to "10" here, which keeps the int.Parse call
                    // when the timeline is built from throwing.
                    if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out var updateInterval))
                    {
                        UpdateInterval = "10";
                    }

                    // A false result keeps the user on this page.
                    if (!ImportCalendarEvents())
                    {
                        ConnectionStatusVisible = true;
                        return false;
                    }

                    return true;
                });
            });

            // When editing, a calendar keeps the colour already stored for its Id; otherwise it
            // gets the Outlook default bubble colour. Two stored entries with the same Id make
            // SingleOrDefault throw, and ImportCalendarEvents' catch reports that as Error.
            int GetColor(string outlookCalendarId)
            {
                if (State.EditedTimeline != null)
                {
                    var outlookCalendar =
                        ((OutlookCalendarTimeline) State.EditedTimeline).OutlookCalendars.SingleOrDefault(
                            a => a.OutlookCalendarId == outlookCalendarId);
                    if (outlookCalendar != null)
                        return (outlookCalendar.Color);
                }

                return ColorHelper.RgbValuesToColor(
                    CustomColorPickerWindow.OutlookDefaultBubbleRed,
                    CustomColorPickerWindow.OutlookDefaultBubbleGreen,
                    CustomColorPickerWindow.OutlookDefaultBubbleBlue);
            }

            bool ImportCalendarEvents()
            {
                try
                {
                    // Only checked folders become calendars, each with its name, Id and colour.
                    var calendars = OutlookCalendars.Where(a => a.IsChecked).Select(a => new OutlookCalendar
                        {
                            Name = a.OutlookCalendarFolder.Name,
                            OutlookCalendarId = a.OutlookCalendarFolder.Id,
                            Color = GetColor(a.OutlookCalendarFolder.Id)
                        })
                        .ToList();

                    // Having no checked calendar fails the step without an exception, so Error is
                    // not set.
                    if (calendars.Count() == 0)
                    {
                        return false;
                    }

                    OutlookCalendarTimeline timeline;
                    if (State.EditedTimeline == null)
                    {
                        // The timeline id constant is passed as both factory arguments and also
                        // used as the source type name.
                        timeline = (OutlookCalendarTimeline)timelineFactory.Create(Constants.OutlookCalendarTimelineId, Constants.OutlookCalendarTimelineId);
                        timeline.SourceTypeName = Constants.OutlookCalendarTimelineId;
                    }
                    else
                    {
                        // When editing, the existing timeline object is changed in place, before
                        // the import has succeeded.
                        timeline = (OutlookCalendarTimeline)State.EditedTimeline;
                    }
                    
                    timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current[Constants.DefaultTitle] : Title;
                    // For example, "30" gives a 30-second interval, and an empty string gives 10
                    // seconds.
                    timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 10 : int.Parse(UpdateInterval));

                    timeline.OutlookCalendars = calendars;
                    timeline.SourceAddress = "";
                    timeline.UseCategories = UseCategories;

                    // Both the from and to dates are the current date. Any exception thrown by the
                    // import, or by the entity factory, falls into the catch below.
                    OutlookCalendarImporter.GetEvents(
                        calendars,
                        UseCategories,
                        getNewGroup: () => timelineEntityFactory.Create<Group>(timeline),
                        getNewActivity: () => timelineEntityFactory.Create<Activity>(timeline),
                        from: Clock.Now().Date,
                        to: Clock.Now().AddDays(0).Date,
                        dayStartShift: (TimeSpan)globalAppSettings.GetSnapshot().GetDayStartShift());

                    // A new timeline is added to the wizard state; an edited one is passed back as
                    // an update.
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
                catch (Exception ex)
                {
                    // The exception is stored so the view can show it, and the step reports
                    // failure instead of throwing.
                    Error = ex;
                    return false;
                }
            }
        }

        /// <summary>
        /// No page follows this one, which matches IsLastPage.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage => true;
    }
}
