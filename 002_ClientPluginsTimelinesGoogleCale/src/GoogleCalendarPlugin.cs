using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;
using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {
        private const string NameKey = "ManicTime.Plugin.GoogleCalendar.Name";
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
    }

    public class
        GoogleCalendarPluginServiceConfigurator
        : ManicTime.IServiceConfigurator
    {
        private readonly PluginContext m_serviceContainerProvider;
        public
            GoogleCalendarPluginServiceConfigurator(
                PluginContext pluginContext
            )
        {
            m_serviceContainerProvider =
                pluginContext;
        }

        public
            void
            ConfigureServices(
                IServiceCollection services
            )
        {
            services.AddSingleton(
                new GoogleCalendarService(
                    m_serviceContainerProvider.ContentDir
                )
            );
            services.AddSingleton<GoogleCalendarDayViewLoader>();
            services.AddSingleton<GoogleCalendarImporter>();
            services.AddSingleton<
                GoogleCalendarActivityFetcher
            >();
        }
    }
}
