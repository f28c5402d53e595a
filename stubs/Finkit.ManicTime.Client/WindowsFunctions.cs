// Stand-in of the host's window functions: a window's text is what was registered for its handle.
using System;
using System.Collections.Concurrent;
using System.Text;

namespace ManicTime.Client.Tracker.Win
{
    public static class WindowsFunctions
    {
        private static readonly ConcurrentDictionary<IntPtr, string> WindowTexts = new();

        public static void SetWindowText(IntPtr hWnd, string text) => WindowTexts[hWnd] = text;

        public static int GetWindowTextLength(IntPtr hWnd) => WindowTexts.TryGetValue(hWnd, out var text) ? text.Length : 0;

        public static int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount)
        {
            if (!WindowTexts.TryGetValue(hWnd, out var value) || maxCount <= 0)
                return 0;
            text.Clear().Append(value, 0, Math.Min(value.Length, maxCount - 1));
            return text.Length;
        }
    }
}
