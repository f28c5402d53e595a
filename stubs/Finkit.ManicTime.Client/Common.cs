// Stand-in of the host's common helpers that the calendar parts use: translations (they return their key),
// help topics, commands, the clock, colours, dates and day-start shifting, and the thread helper.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;

namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => key;
    }

    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "HelpAddExchangeTimeline";
        public const string HelpAddGoogleTimeline = "HelpAddGoogleTimeline";
        public const string HelpAddOutlookTimeline = "HelpAddOutlookTimeline";
        public const string AuthenticationIssues = "AuthenticationIssues";
    }

    // A date is a day number (days since 0001-01-01); a shifted day starts dayStartShift after midnight.
    public static class WindowsDayStartShiftHelper
    {
        public static DateTime AsStartDateTime(this int date, TimeSpan dayStartShift) =>
            DateOnly.FromDayNumber(date).ToDateTime(TimeOnly.MinValue) + dayStartShift;

        public static DateTime AsEndDateTime(this int date, TimeSpan dayStartShift) => AsStartDateTime(date + 1, dayStartShift);

        public static int AsStartDate(this DateTime time, TimeSpan dayStartShift) => DateTimeHelper.FromUnshiftedDateTime(time - dayStartShift);
    }

    public static class DateTimeHelper
    {
        public static int FromUnshiftedDateTime(this DateTime time) => DateOnly.FromDateTime(time).DayNumber;
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    public class Translation
    {
        public static Translation Current { get; } = new();

        public string this[string key] => key;
    }

    public static class TranslationKeys
    {
        public const string ViewInstallAddTimelineAddExchangeCalendarTitle = "ViewInstallAddTimelineAddExchangeCalendarTitle";
        public const string TimelineWizardTitleName = "TimelineWizardTitleName";
        public const string ViewExchangeExchangeCalendarTimelineCalendarsEmptyListError = "ViewExchangeExchangeCalendarTimelineCalendarsEmptyListError";
    }
}

namespace Finkit.ManicTime.Common.Core
{
    // The view runs the command's action while it can execute.
    public class DelegateCommand(Action execute)
    {
        public bool CanExecute { get; set; } = true;

        public void Execute()
        {
            if (CanExecute)
                execute();
        }
    }

    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    public static class EnumerableHelper
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    // Colours are ARGB ints.
    public static class ColorHelper
    {
        public static int RgbValuesToColor(byte red, byte green, byte blue) => unchecked((int)0xFF000000) | red << 16 | green << 8 | blue;

        public static int ToRgb(string color) =>
            unchecked((int)0xFF000000) | int.Parse(color.TrimStart('#'), NumberStyles.HexNumber);
    }

    public static class RandomColorGenerator
    {
        // A colour of its own for each key, the same in every run.
        public static int GetRandomColor(string key)
        {
            var hash = key.Aggregate(17, (value, c) => unchecked(value * 31 + c));
            return ColorHelper.RgbValuesToColor((byte)hash, (byte)(hash >> 8), (byte)(hash >> 16));
        }
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o", CultureInfo.InvariantCulture);
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    public static class DayStartShiftExtensions
    {
        public const string DayStartShiftKey = "DayStartShift";

        // The settings hold the shift as a time span ("04:00"); none is no shift.
        public static TimeSpan GetDayStartShift(this IGlobalAppSettingsSnapshot settings) =>
            TimeSpan.TryParse(settings.Get<string>(DayStartShiftKey), CultureInfo.InvariantCulture, out var shift) ? shift : TimeSpan.Zero;

        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class PluginDescriptionExtensions
    {
        public static string GetPluginTooltipDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;

        public static string GetPluginDetailsDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : description;
    }
}
