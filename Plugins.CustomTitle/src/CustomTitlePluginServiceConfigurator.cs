/*
 * Builds the title retriever and jump-list retriever once, from the plugin's assembly and content
 * directories, and registers them as singletons.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle;

public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
	readonly PluginContext _pluginContext;

	public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
	{
		_pluginContext = pluginContext;
	}

	public void ConfigureServices(IServiceCollection services)
	{
		// This one instance goes to the title retriever and the container, so the plugin's enable
		// calls reach the instance the title retriever uses.
		JumpListRecentFileRetriever jumpListRecentFileRetriever = new JumpListRecentFileRetriever();
		CustomTitleRetreiver titleRetreiver = new CustomTitleRetreiver(_pluginContext.AssemblyDir, _pluginContext.ContentDir, jumpListRecentFileRetriever);
		services.AddSingleton(titleRetreiver);
		services.AddSingleton(jumpListRecentFileRetriever);
		// Registering the same object again makes both service types resolve to one instance.
		services.AddSingleton<IDocumentRetreiver>(titleRetreiver);
	}
}
