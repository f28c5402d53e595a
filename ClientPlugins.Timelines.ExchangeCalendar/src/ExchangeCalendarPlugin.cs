/*
 * Registers the Exchange calendar plugin with the host as the plugin container constructs it.
 * Under one string key, the constructor wires a timeline type that allows several instances, a
 * timeline factory and a SingleGroupActivity entity factory. It also registers the day view
 * loader, the add-timeline wizard view model factory, the source type's display data and the
 * activity fetcher. The injected services are only passed on to the registries.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using System;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar {
    [Plugin]
    public class ExchangeCalendarPlugin {
        private const string PluginNameTranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, ExchangeCalendarDayViewLoader loader, Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel, ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher) {

            // The name is given as a delegate, so the translation is looked up when the name is
            // requested rather than at registration.
            var timelineType = new TimelineType(
                    pluginContext.Spec,
                    ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                    () => translator.GetTranslation("ManicTime.Timeline.ExchangeCalendar.Name"))
                .WithAllowMultipleInstances(true);

            timelineTypeRegistry.RegisterTimeline(timelineType);

            // Each call creates a new timeline, whose default display name comes from its timeline
            // type.
            timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, "ManicTime.TimelineType.Timeline.ExchangeCalendar", t => t.TimelineType.GetDefaultDisplayName()));

            // Activities of this timeline type are created as SingleGroupActivity instances.
            timelineTypeRegistry.RegisterTimelineEntityFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());

            // SourceTypeName and TimelineTypeName hold the same value, so source and timeline
            // registrations share one key.
            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName, loader);

            // The factory delegate itself is registered, not a view model instance created here.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                createAddExchangeCalendarSourceTimelineViewModel);

            sourceTypeRegistry.RegisterSourceType(new SourceType(
                        ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                        () => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Source.Name"),
                        EmbeddedDataReader.GetInt(7))
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path("pack://application:,,,/ClientPlugins.Timelines.ExchangeCalendar;component/Assets/Images/Icons.32.png")
                .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Source.Description")));

            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName, exchangeCalendarActivityFetcher);
        }
    }
}
