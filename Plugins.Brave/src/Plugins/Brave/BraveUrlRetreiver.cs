using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using System;

namespace Plugins.Brave
{
    // Reads the address bar of the Brave versions from fromVersion up to (not including) toVersion.
    public abstract class BraveUrlRetreiver : IDocumentRetreiver
    {
        private readonly ILogger _logger;
        private readonly IAutomationDocumentRetreiver _automation;
        private readonly int _fromVersion;
        private readonly int _toVersion;

        protected BraveUrlRetreiver(ILoggerFactory loggerFactory, IAutomationDocumentRetreiver automation, int fromVersion, int toVersion = int.MaxValue)
        {
            _logger = loggerFactory.CreateLogger(GetType());
            _automation = automation;
            _fromVersion = fromVersion;
            _toVersion = toVersion;
        }

        public DocumentInfo? GetDocument(ApplicationInfo application)
        {
            if (UrlHelper.IsBraveProcess(application.ProcessName)
                && application.ProductMajorPart >= _fromVersion && application.ProductMajorPart < _toVersion)
            {
                try
                {
                    return _automation.GetDocumentFromProcess(application.WindowHandle);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Failed to read url");
                }
            }

            return null;
        }
    }

    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.EveryTransition, CallOrder = 3)]
    public class Brave89UrlRetreiver(ILoggerFactory loggerFactory)
        : BraveUrlRetreiver(loggerFactory, new ManicTime.Client.Plugins.Brave.Brave88Automation(loggerFactory), 89, 92);

    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.EveryTransition, CallOrder = 3)]
    public class Brave92UrlRetreiver(ILoggerFactory loggerFactory)
        : BraveUrlRetreiver(loggerFactory, new Brave92Automation(loggerFactory), 92, 116);

    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.EveryTransition, CallOrder = 3)]
    public class Brave141UrlRetreiver(ILoggerFactory loggerFactory)
        : BraveUrlRetreiver(loggerFactory, new Brave116Automation(loggerFactory), 130);
}
