using System.Text.Json.Serialization;

namespace ManicTime.Office365Calendar.Models;

public class Office365CalendarData
{
    public string Id { get; init; } = "";

    public string Name { get; init; } = "";

    // "#RRGGBB", or null where the calendar has none.
    [JsonPropertyName("hexColor")]
    public string? Color { get; init; }

    [JsonPropertyName("isDefaultCalendar")]
    public bool IsDefault { get; init; }
}

public record CalendarWithItems(Office365CalendarData CalendarData, CalendarItem[] Items);

public record Office365TimeZone(string TimeZone);

public record DateTimeTimeZone(DateTime DateTime, string? TimeZone);

public record Location(string? DisplayName);

public record EmailAddress(string? Address);

public record Attendee(EmailAddress? EmailAddress);

public class CalendarItem
{
    public string Id { get; init; } = "";
    public string Subject { get; init; } = "";
    public string? BodyPreview { get; init; }
    public bool IsAllDay { get; init; }
    public bool IsOrganizer { get; init; }
    public DateTimeTimeZone Start { get; init; } = null!;
    public DateTimeTimeZone End { get; init; } = null!;
    public Location? Location { get; init; }
    public List<string>? Categories { get; init; }
    public List<Attendee>? Attendees { get; init; }
}

public record CalendarItemTimes(DateTime StartTime, DateTime EndTime);
