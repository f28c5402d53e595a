using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Plugins.Brave;

namespace ManicTime.Client.Plugins.Brave
{
    public class BravePluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IDocumentRetreiver, Brave88UrlRetreiver>();
            services.AddSingleton<IDocumentRetreiver, Brave141UrlRetreiver>();
            services.AddSingleton<IDocumentRetreiver, Brave116UrlRetreiver>();

            services.AddSingleton<IApplicationStatusProvider, BraveApplicationStatusProvider>();
            services.AddSingleton<IApplicationStatusProvider, Brave70ApplicationStatusProvider>();
            services.AddSingleton<IDocumentRetreiver, Brave89UrlRetreiver>();
            services.AddSingleton<IDocumentRetreiver, Brave92UrlRetreiver>();
        }
    }
}
