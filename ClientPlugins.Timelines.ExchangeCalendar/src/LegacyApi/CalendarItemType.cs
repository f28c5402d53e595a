namespace Exchange365WS;

// An Exchange Web Services calendar item, with the members the importer reads.
public class CalendarItemType
{
    public ItemIdType ItemId { get; set; } = new();
    public string? Subject { get; set; }
    public string? Location { get; set; }
    public string[]? Categories { get; set; }
    public bool IsAllDayEvent { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
}

public class ItemIdType
{
    public string? Id { get; set; }
}
