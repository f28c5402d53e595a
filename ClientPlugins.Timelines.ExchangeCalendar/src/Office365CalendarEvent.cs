using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;

namespace ClientPlugins.Timelines.ExchangeCalendar;

// An Office 365 event as the day view loader and the activity fetcher show it: times in local time.
public class Office365CalendarEvent(CalendarItem item)
{
    public string Title => item.Subject;
    public string Subject => item.Subject;
    public string Description => item.BodyPreview ?? "";
    public bool IsOrganizer => item.IsOrganizer;
    public DateTime StartTime { get; } = CalendarItemService.ToLocalTime(item.Start, item.IsAllDay, TimeZoneInfo.Utc);
    public DateTime EndTime { get; } = CalendarItemService.ToLocalTime(item.End, item.IsAllDay, TimeZoneInfo.Utc);
    public int Duration => (int)(EndTime - StartTime).TotalMinutes;

    public Participant[] Participants { get; } =
        (item.Attendees ?? []).Select(a => new Participant(a.EmailAddress?.Address ?? "")).ToArray();

    public record Participant(string Email);
}
