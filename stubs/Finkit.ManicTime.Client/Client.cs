// Stand-in of the host's client services and constants that the calendar parts use.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    // Handed in by the host; the parts call none of its members.
    public interface IPE
    {
    }

    public class PE : IPE
    {
    }
}

namespace Finkit.ManicTime.Common.Plugins
{
    public static class TimelineTypeNames
    {
        public const string Exchange = "ManicTime/ExchangeCalendar";
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    public record TimelineSaveStatus(long Timestamp);

    // Saves timelines to the host's store: here, a dictionary that keeps the last saved state of each.
    public class TimelinesMessageClient
    {
        public ConcurrentDictionary<Timeline, long> SavedTimelines { get; } = new();

        public Task<TimelineSaveStatus> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            var timestamp = DateTime.UtcNow.Ticks;
            SavedTimelines[timeline] = timestamp;
            return Task.FromResult(new TimelineSaveStatus(timestamp));
        }
    }
}

namespace Finkit.ManicTime.Client.Main.Logic
{
    public static class ClientColorHelper
    {
        public static System.Windows.Media.Color FromArgb(int argb) =>
            System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }
}

namespace Finkit.ManicTime.Shared.CustomColorPicker
{
    public static class CustomColorPickerWindow
    {
        public const byte OutlookDefaultBubbleRed = 171;
        public const byte OutlookDefaultBubbleGreen = 163;
        public const byte OutlookDefaultBubbleBlue = 44;
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    using Finkit.ManicTime.Common;

    // Days as day numbers; PreferNext starts each day at midnight.
    public class DayStartShift(TimeSpan shift)
    {
        public static DayStartShift PreferNext() => new(TimeSpan.Zero);

        public int GetNextDate(int date) => date + 1;

        public DateTimeOffset GetDayStart(int date) => date.AsStartDateTime(shift);

        public DateTimeOffset GetDayEnd(int date) => date.AsEndDateTime(shift);
    }
}
