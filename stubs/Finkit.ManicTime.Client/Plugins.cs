// Stand-in of the host's plug-in contract: what a part's assembly offers the host.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime
{
    public interface IServiceConfigurator
    {
        void ConfigureServices(IServiceCollection services);
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext(string spec, string assemblyDir, string contentDir)
    {
        public string Spec { get; } = spec;
        public string AssemblyDir { get; } = assemblyDir;
        public string ContentDir { get; } = contentDir;
    }
}
