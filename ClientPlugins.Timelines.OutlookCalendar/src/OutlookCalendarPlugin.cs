/*
 * Registers the Outlook calendar timeline with the host. All the work happens in the constructor,
 * which gets its collaborators by injection. It registers a timeline type that allows several
 * instances, a factory that builds timelines, the day view loader, the wizard view model factory,
 * the source type and the activity fetcher. Every registration uses the same type name string, so
 * the host can match them up.
 */
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using System;
using Microsoft.Win32;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarPlugin
    {

        private const string DisplayNameKey = "ManicTime.Plugin.OutlookCalendar.Name";
        /// <summary>
        /// Both keys hold the same string, so the source type and the timeline type resolve to one
        /// name.
        /// </summary>
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, OutlookCalendarDayViewLoader loader, Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel, OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
        {
            var timelineType = new TimelineType(
                    pluginContext.Spec,
                    SourceTypeName,
                    () => translator.GetTranslation(DisplayNameKey))
                .WithAllowMultipleInstances(true);

            timelineTypeRegistry.RegisterTimeline(timelineType);

            // Each call builds a new timeline. Its display name falls back to the timeline type's
            // default name.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, "ManicTime.TimelineType.Timeline.OutlookCalendar", t => t.TimelineType.GetDefaultDisplayName()));

            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);

            // A factory is passed rather than an instance, so each time the wizard opens it can
            // get a fresh view model.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);

            // The display name is a lambda, so the translation is looked up each time it is read
            // rather than once here.
            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(DisplayNameKey), 0)
                .WithHelpTopic(WebTopics.HelpAddOutlookTimeline));

            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, outlookCalendarActivityFetcher);
        }
    }
}
