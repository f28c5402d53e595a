using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave
{
    public class Brave88Automation : IAutomationDocumentRetreiver
    {
        private readonly AutomationPath _automationPath;
        private ILogger<Brave88Automation> _logger;

        public Brave88Automation(
            ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave88Automation>();
            _automationPath =
                new AutomationPath(
                    new[]
                    {
                        new AutomationNodeRule(ControlType.Pane),
                        new AutomationNodeRule(ControlType.Pane),
                        new AutomationNodeRule(ControlType.Pane),
                        new AutomationNodeRule(ControlType.Pane),
                        new AutomationNodeRule(ControlType.Group),
                        new AutomationNodeRule(ControlType.Edit)
                    },
                    _logger,
                    true);
        }

        public bool TestRules(nint windowHandle)
        {
            _logger.LogDebug($"TestRules");
            return _automationPath.TestPath(windowHandle);
        }

        public DocumentInfo? GetDocumentFromProcess(nint windowHandle)
        {
            Uri? url = UrlHelper.ParseUrl(_automationPath.GetTextValue(windowHandle));
            if (url != null)
            {
                return new DocumentInfo()
                {
                    DocumentGroupName = url!.Host,
                    DocumentName = url.ToString(),
                    DocumentType = "URL"
                };
            }

            return null;
        }
    }
}
