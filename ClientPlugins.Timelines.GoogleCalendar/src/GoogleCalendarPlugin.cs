/*
 * Registers a Google Calendar timeline with the host's timeline and source registries, and puts
 * the services those registrations need into dependency injection. The configurator adds the
 * calendar service, day-view loader, importer and activity fetcher as singletons, and the
 * add-timeline view model as transient. The plugin constructor then receives those instances and
 * hands each one to a registry under a shared type name.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;
using Finkit.ManicTime.Shared.Plugins;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {
        private const string NameKey = "ManicTime.Plugin.GoogleCalendar.Name";
        /// <summary>
        /// SourceTypeName and TimelineTypeName hold the same string, so registrations made under
        /// either name use one key.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";

        public GoogleCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, GoogleCalendarDayViewLoader loader, Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel, GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
        {
            // The display name is passed as a delegate, so the translation is looked up each time
            // the name is read, not once here.
            var timelineType = new TimelineType(
                    pluginContext.Spec,
                    SourceTypeName,
                    () => translator.GetTranslation(NameKey))
                .WithAllowMultipleInstances(true);

            timelineTypeRegistry.RegisterTimeline(timelineType);

            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, "ManicTime.TimelineType.Timeline.GoogleCalendar", t => t.TimelineType.GetDefaultDisplayName()));

            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);

            // The factory delegate is registered rather than an instance, so each call can produce
            // a fresh view model.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);

            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(NameKey), 0)
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline));

            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);
        }
    }

    public class GoogleCalendarPluginServiceConfigurator : ManicTime.IServiceConfigurator
    {
        private readonly PluginContext _pluginContext;

        public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
        {
            _pluginContext = pluginContext;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // The service is built here from the plugin's content directory rather than by the
            // container, and that single instance is shared by every consumer.
            services.AddSingleton(new GoogleCalendarService(_pluginContext.ContentDir));
            services.AddSingleton<GoogleCalendarDayViewLoader>();
            services.AddSingleton<GoogleCalendarImporter>();
            services.AddSingleton<GoogleCalendarActivityFetcher>();
            // Registered as transient, so each resolution yields a new view model, unlike the
            // singletons above.
            services.AddTransient<AddGoogleCalendarTimelineViewModel>();
        }
    }
}
