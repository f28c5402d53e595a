using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using System;

namespace Plugins.Brave
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.EveryTransition, CallOrder = 3)]
    public class Brave116UrlRetreiver : IDocumentRetreiver
    {
        private readonly ILogger<Brave116UrlRetreiver> _logger;
        private readonly Brave116Automation _automation;

        public Brave116UrlRetreiver(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave116UrlRetreiver>();
            _automation = new Brave116Automation(loggerFactory);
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
                && (productMajorPart >= 116 && productMajorPart < 129))
            {

                return true;
            }

            return false;
        }
    }
}
