// Stand-in of the host's shared helpers and constants that the parts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Finkit.ManicTime.Shared
{
    public static class Consts
    {
        public const string CustomTitleRulesFileName = "CustomTitleRules.txt";
        public const string CustomLocalTitleRulesFileName = "CustomTitleRules.local.txt";
    }

    public static class Strings
    {
        public static string Document => "Document";
    }

    public static class TupleExtensions
    {
        public static bool IsNull<T1, T2, T3>(this (T1, T2, T3) tuple) =>
            EqualityComparer<(T1, T2, T3)>.Default.Equals(tuple, default);
    }

    // Keeps the most recently stored or read entries, each for its time to live.
    public class LruCache<TKey, TValue>(int capacity, TimeSpan timeToLive)
    {
        private readonly Dictionary<TKey, (TValue Value, DateTime Stored, long Used)> _entries = new();
        private long _clock;

        public TValue GetValueOrDefault(TKey key)
        {
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out var entry))
                    return default;
                if (DateTime.UtcNow - entry.Stored > timeToLive)
                {
                    _entries.Remove(key);
                    return default;
                }
                _entries[key] = entry with { Used = ++_clock };
                return entry.Value;
            }
        }

        public void Set(TKey key, TValue value)
        {
            lock (_entries)
            {
                _entries[key] = (value, DateTime.UtcNow, ++_clock);
                if (_entries.Count > capacity)
                    _entries.Remove(_entries.MinBy(e => e.Value.Used).Key);
            }
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
