/*
 * Adds the plugin's classes to the dependency injection container. The loader and fetcher are
 * shared singletons, while every request for the wizard view model creates a new one.
 */
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarPluginServiceConfigurator : ManicTime.IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<OutlookCalendarDayViewLoader>();
            services.AddSingleton<OutlookCalendarActivityFetcher>();
            services.AddTransient<AddOutlookCalendarSourceTimelineViewModel>();
        }
    }
}
