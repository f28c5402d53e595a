using global::ManicTime;
using global::ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using global::Microsoft.Extensions.DependencyInjection;

namespace Plugins.BluebeamRevu;

public class BluebeamRevuPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IDocumentRetreiver, BluebeamRevuRetriever>();
    }
}
