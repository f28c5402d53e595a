// Replacement of the UIAComWrapper package (Windows UI Automation), which isn't served here: a window's element
// tree is what the example or a test registered for its handle.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace UIAComWrapper
{
    public class ControlType
    {
        public static readonly ControlType Button = new("Button");
        public static readonly ControlType Edit = new("Edit");
        public static readonly ControlType Group = new("Group");
        public static readonly ControlType Pane = new("Pane");
        public static readonly ControlType ToolBar = new("ToolBar");

        private ControlType(string programmaticName) => ProgrammaticName = programmaticName;

        public string ProgrammaticName { get; }

        public static ControlType Parse(string name) =>
            new[] { Button, Edit, Group, Pane, ToolBar }.Single(t => t.ProgrammaticName == name);
    }

    public enum TreeScope
    {
        Children
    }

    public class Condition
    {
        public static readonly Condition TrueCondition = new();
    }

    public class AutomationPattern
    {
    }

    public class AutomationElement(
        ControlType controlType,
        string name = "",
        string value = null,
        bool isEnabled = true,
        string description = "",
        string defaultAction = "",
        params AutomationElement[] children)
    {
        private static readonly ConcurrentDictionary<nint, AutomationElement> Roots = new();

        public AutomationElementInformation Current { get; } = new(name, isEnabled, controlType);

        public static void Register(nint windowHandle, AutomationElement root) => Roots[windowHandle] = root;

        public static AutomationElement FromHandle(nint windowHandle) => Roots.GetValueOrDefault(windowHandle);

        public AutomationElementCollection FindAll(TreeScope scope, Condition condition) => new(children);

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = pattern == ValuePattern.Pattern && value != null ? new ValuePattern(value)
                : pattern == LegacyIAccessiblePattern.Pattern ? new LegacyIAccessiblePattern(description, defaultAction)
                : null;
            return patternObject != null;
        }

        public readonly struct AutomationElementInformation(string name, bool isEnabled, ControlType controlType)
        {
            public string Name => name;
            public bool IsEnabled => isEnabled;
            public ControlType ControlType => controlType;
        }
    }

    public class AutomationElementCollection(IReadOnlyList<AutomationElement> elements) : IEnumerable
    {
        public IEnumerator GetEnumerator() => elements.GetEnumerator();
    }

    public class ValuePattern(string value)
    {
        public static readonly AutomationPattern Pattern = new();

        public ValuePatternInformation Current { get; } = new(value);

        public readonly struct ValuePatternInformation(string value)
        {
            public string Value => value;
        }
    }

    public class LegacyIAccessiblePattern(string description, string defaultAction)
    {
        public static readonly AutomationPattern Pattern = new();

        public LegacyIAccessiblePatternInformation Current { get; } = new(description, defaultAction);

        public readonly struct LegacyIAccessiblePatternInformation(string description, string defaultAction)
        {
            public string Description => description;
            public string DefaultAction => defaultAction;
        }
    }
}
