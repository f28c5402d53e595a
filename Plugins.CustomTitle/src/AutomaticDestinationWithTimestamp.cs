/*
 * Pairs an automatic destination with a point in time in one immutable holder. The constructor
 * sets both values once, and they are exposed read-only.
 */
using System;
using JumpList.Automatic;

namespace Plugins.CustomTitle;

public class AutomaticDestinationWithTimestamp
{
    private readonly AutomaticDestination _automaticDestination;

    private readonly DateTime _timestamp;

    public AutomaticDestination AutomaticDestination => _automaticDestination;

    public DateTime Timestamp => _timestamp;

    public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
    {
        _automaticDestination = automaticDestination;
        _timestamp = timestamp;
    }
}
