using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle;

public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
	readonly PluginContext __pluginContext;

	public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
	{
		__pluginContext = pluginContext;
	}

	public void ConfigureServices(IServiceCollection services)
	{
		JumpListRecentFileRetriever jumpListRecentFileRetriever = new JumpListRecentFileRetriever();
		CustomTitleRetreiver titleRetreiver = new CustomTitleRetreiver(__pluginContext.AssemblyDir, __pluginContext.ContentDir, jumpListRecentFileRetriever);
		services.AddSingleton(titleRetreiver);
		services.AddSingleton(jumpListRecentFileRetriever);
		services.AddSingleton<IDocumentRetreiver>(titleRetreiver);
	}
}
