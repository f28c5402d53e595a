using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;

namespace ManicTime.Client.Plugins.Brave
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.EveryTransition, CallOrder = 3)]
    public class Brave88UrlRetreiver : IDocumentRetreiver
    {
        private Brave88Automation _automation;
        private readonly ILogger<Brave88UrlRetreiver> _logger;

        public Brave88UrlRetreiver(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave88UrlRetreiver>();
            _automation = new Brave88Automation(loggerFactory);
        }

        public DocumentInfo? GetDocument(ApplicationInfo application)
        {
            if (IsCandidateForUrlExtraction(application.ProcessName, application.ProductMajorPart, application.WindowTitle))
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

        private static bool IsCandidateForUrlExtraction(string? name, int? productMajorPart,
            string windowTitle)
        {
            if (UrlHelper.IsBraveProcess(name)
                && productMajorPart < 130)
            {
                return true;
            }

            return false;
        }
    }
}
