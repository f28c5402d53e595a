using System;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave
{
    public class BraveUserProfileAutomation
    {
        private readonly ILogger<BraveUserProfileAutomation> _logger;

        public BraveUserProfileAutomation(
            ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<BraveUserProfileAutomation>();
        }

        private AutomationPath CreateAutomationPath(string user) => new(
                   new[]
                   {
                       new AutomationNodeRule(ControlType.Pane),
                       new AutomationNodeRule(ControlType.Pane),
                       new AutomationNodeRule(ControlType.Pane),
                       new AutomationNodeRule(ControlType.Pane),
                       new AutomationNodeRule(
                           ControlType.Button,
                           x =>
                               x.Current.IsEnabled
                               && x.Current.Name == user
                               && AutomationHelpers.TryExtractPattern<LegacyIAccessiblePattern>(x, LegacyIAccessiblePattern.Pattern).Current.Description == ""
                               && AutomationHelpers.TryExtractPattern<LegacyIAccessiblePattern>(x, LegacyIAccessiblePattern.Pattern).Current.DefaultAction != ""
                       )
                   },
                   _logger,
                   true
                );
        public bool TestRules(IntPtr windowHandle, string user)
        {
            _logger.LogDebug($"Checking user profile");
            var automationPath = CreateAutomationPath(user);
            return automationPath.TestPath(windowHandle);
        }

        public string? GetUserProfile(IntPtr windowHandle, string user)
        {
            var automationPath = CreateAutomationPath(user);
            return automationPath.GetNameValue(windowHandle);
        }
    }
}
