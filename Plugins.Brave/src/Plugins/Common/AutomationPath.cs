using System;
using System.Linq;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common
{
    public interface IAutomationDocumentRetreiver
    {
        bool TestRules(nint windowHandle);

        DocumentInfo? GetDocumentFromProcess(nint windowHandle);
    }

    public class AutomationNodeRule(ControlType controlType, Func<AutomationElement, bool>? condition = null)
    {
        public bool IsMatch(AutomationElement element) =>
            element.Current.ControlType == controlType && (condition == null || condition(element));
    }

    public static class AutomationHelpers
    {
        public static T? TryExtractPattern<T>(AutomationElement element, AutomationPattern pattern) where T : class =>
            element.TryGetCurrentPattern(pattern, out var patternObject) ? patternObject as T : null;
    }

    // From a window's UI Automation root, one level a rule: the first child of the rule's control type that meets its condition.
    public class AutomationPath(AutomationNodeRule[] rules, ILogger logger, bool logBreaks)
    {
        public bool TestPath(nint windowHandle) => FindElement(windowHandle) != null;

        public string? GetTextValue(nint windowHandle)
        {
            var element = FindElement(windowHandle);
            return element == null ? null : AutomationHelpers.TryExtractPattern<ValuePattern>(element, ValuePattern.Pattern)?.Current.Value;
        }

        public string? GetNameValue(nint windowHandle) => FindElement(windowHandle)?.Current.Name;

        private AutomationElement? FindElement(nint windowHandle)
        {
            var element = AutomationElement.FromHandle(windowHandle);
            for (var level = 0; element != null && level < rules.Length; level++)
            {
                element = element.FindAll(TreeScope.Children, Condition.TrueCondition).Cast<AutomationElement>()
                    .FirstOrDefault(rules[level].IsMatch);
                if (element == null && logBreaks)
                    logger.LogDebug("Automation path breaks at level {Level}", level);
            }
            return element;
        }
    }
}
