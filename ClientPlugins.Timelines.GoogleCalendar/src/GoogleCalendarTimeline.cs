/*
 * Extends the base Timeline with three settings: a group color, a token key and the calendars to
 * show. Each is stored in the inherited Properties map under its own property name and read back
 * through GetPropertyValueOrDefault.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Concurrent;
using System.Windows;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarTimeline : Timeline
{
  /// <summary>
  /// The key comes from nameof in both the getter and setter, so renaming a property also changes
  /// where its value is stored.
  /// </summary>
  public int GroupColor
  {
    get => GetPropertyValueOrDefault<int>(nameof(GroupColor));
    set => Properties[nameof(GroupColor)] = value;
  }

  // The key under which the timeline's sign-in token is kept in the content dir's token store.
  public string TimelineKey
  {
    get => GetPropertyValueOrDefault<string>(nameof(TimelineKey));
    set => Properties[nameof(TimelineKey)] = value;
  }

  public string[] CalendarsToShow
  {
    get => GetPropertyValueOrDefault<string[]>(nameof(CalendarsToShow));
    set => Properties[nameof(CalendarsToShow)] = value;
  }

  /// <summary>
  /// No logic of its own; all four arguments pass straight to the base Timeline.
  /// </summary>
  public GoogleCalendarTimeline(
    TimelineType timelineType,
    string typeName,
    string genericTypeName,
    Func<Timeline, string> getDefaultDisplayName) : base(timelineType,
                                                         typeName,
                                                         genericTypeName,
                                                         getDefaultDisplayName) 
  {
    
  }
}
