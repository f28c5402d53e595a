/*
 * Registers a document retriever that reports the active AutoCAD drawing for processes named acad.
 * GetDocumentInfo gets the running application object over COM and reads ActiveDocument and then
 * FullName through late-bound property calls. Each result is cached by window title. When the call
 * fails with the retry-later HResult, it retries, and after the third failure it falls back to the
 * cached entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Shared.Logging;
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

        /// <summary>
        /// Holds the last successful result per window title. It is overwritten on each success and
        /// read only when retries run out.
        /// </summary>
        readonly Dictionary<string, DocumentInfo> englishDocuments = new();

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    var app = MarshalEx.GetActiveObject("AutoCAD.Application");
                    var document = InvokeProperty(app, "ActiveDocument");
                    var fullName = (string)InvokeProperty(document, "FullName");
                    // The assignment both caches and returns the new object. For a path ending in
                    // plan.dwg, the group name is plan.dwg.
                    return englishDocuments[application.WindowTitle] = new DocumentInfo
                    {
                        DocumentGroupName = Path.GetFileName(fullName),
                        DocumentName = fullName,
                        DocumentType = "Drawing",
                    };
                }
                catch (Exception ex) when ((uint)(ex.InnerException ?? ex).HResult == RpcServerCallRetryLater)
                {
                    // The filter above checks InnerException first because InvokeMember wraps
                    // errors from the target. Attempts 1 and 2 sleep 100 ms and loop, and attempt
                    // 3 returns the cached entry, or null for an unseen title.
                    if (attempt == 3)
                        return englishDocuments.GetValueOrDefault(application.WindowTitle);
                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and returns null without a retry.
                    ApplicationLog.WriteError(ex);
                    return null;
                }
            }
        }

        private static object InvokeProperty(object target, string name)
        {
            return target.GetType().InvokeMember(name, BindingFlags.GetProperty, null, target, null);
        }
    }
}
