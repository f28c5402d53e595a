using System;
using System.Collections.Generic;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;
using ManicTime.Client.Tracker;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoCAD
{
    public class AutoCADPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IDocumentRetreiver, AutoCADRetriever>();

        }
    }

    [DocumentRetreiver( DocumentCacheOption=DocumentCacheOption.PerApplication)]
    public class AutoCADRetriever : DocumentRetreiverBase
    {
        private const uint RpcServerCallRetryLater = 2147549450u;

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, "acad", StringComparison.OrdinalIgnoreCase);
        }

        readonly Dictionary<string, DocumentInfo> englishDocuments = new();
    }
}
