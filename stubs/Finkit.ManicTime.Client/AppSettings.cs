// Stand-in of the host's application settings: they hold the values they were given.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);
        string DataDir();
    }

    public class GlobalAppSettings(string dataDir)
    {
        private readonly Dictionary<string, object> _values = new();
        private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = new();

        public void Set(string key, object value)
        {
            lock (_values)
                _values[key] = value;
            Action<IGlobalAppSettingsSnapshot>[] subscribers;
            lock (_subscribers)
                subscribers = _subscribers.ToArray();
            var snapshot = GetSnapshot();
            foreach (var subscriber in subscribers)
            {
                try
                {
                    subscriber(snapshot);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            }
        }

        // Calls the handler with each changed snapshot, logging what it throws, until the subscription is disposed.
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> handler)
        {
            lock (_subscribers)
                _subscribers.Add(handler);
            return new Subscription(() =>
            {
                lock (_subscribers)
                    _subscribers.Remove(handler);
            });
        }

        private class Subscription(Action dispose) : IDisposable
        {
            public void Dispose() => dispose();
        }

        // The root activity prefixes of Exchange events that the user organizes or is invited to; "nodata" when unset.
        public string AppExchangeCalendarRootActivity => GetString(nameof(AppExchangeCalendarRootActivity)) ?? "nodata";
        public string AppExchangeCalendarRootInvited => GetString(nameof(AppExchangeCalendarRootInvited)) ?? "nodata";

        private string GetString(string key)
        {
            lock (_values)
                return _values.GetValueOrDefault(key) as string;
        }

        public IGlobalAppSettingsSnapshot GetSnapshot()
        {
            lock (_values)
                return new Snapshot(dataDir, new Dictionary<string, object>(_values));
        }

        private class Snapshot(string dataDir, Dictionary<string, object> values) : IGlobalAppSettingsSnapshot
        {
            public T Get<T>(string key) => values.TryGetValue(key, out var value) && value is T t ? t : default;
            public string DataDir() => dataDir;
        }
    }
}
