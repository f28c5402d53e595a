using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar;

public static class CalendarItemService
{
    // The item's start and end in local time, cut to [from, to]; null when it lies outside.
    public static CalendarItemTimes? GetTimes(CalendarItem item, TimeZoneInfo timeZone, DateTime from, DateTime to)
    {
        var start = ToLocalTime(item.Start, item.IsAllDay, timeZone);
        var end = ToLocalTime(item.End, item.IsAllDay, timeZone);
        if (end <= from || start >= to)
            return null;

        return new CalendarItemTimes(start < from ? from : start, end > to ? to : end);
    }

    // An all-day item keeps its dates; another is read in its own time zone, else in the given one.
    public static DateTime ToLocalTime(DateTimeTimeZone time, bool isAllDay, TimeZoneInfo timeZone)
    {
        if (isAllDay)
            return DateTime.SpecifyKind(time.DateTime, DateTimeKind.Local);

        var zone = TimeZoneInfo.TryFindSystemTimeZoneById(time.TimeZone ?? "", out var own) ? own : timeZone;
        return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified), zone, TimeZoneInfo.Local);
    }
}

public static class Office365DefaultCalendarColor
{
    // The colour of a calendar that has none of its own.
    public static int Get() => Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(0x00, 0x78, 0xD4);

    // "#RRGGBB" as an ARGB colour.
    public static int ToArgb(this string color) => Finkit.ManicTime.Shared.Helpers.ColorHelper.ToRgb(color);
}
