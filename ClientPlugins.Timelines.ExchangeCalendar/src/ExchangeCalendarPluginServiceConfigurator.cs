/*
 * Registers the calendar plugin's services with dependency injection. Authentication, stored
 * credentials, calendar access, day-view loading and activity fetching each get one shared
 * instance.
 */
using Microsoft.Extensions.DependencyInjection;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using ManicTime;
using ManicTime.Office365Calendar;

#nullable enable

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<Office365Authentication>();
            services.AddSingleton<Office365Credentials>();
            // Transient, so each wizard that adds a calendar timeline gets a fresh view model
            // instead of sharing state.
            services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
            services.AddSingleton<Office365CalendarService>();
            services.AddSingleton<DataAccessApi>();
            services.AddSingleton<ExchangeCalendarDayViewLoader>();
            services.AddSingleton<ExchangeCalendarActivityFetcher>();
        }
    }
}
