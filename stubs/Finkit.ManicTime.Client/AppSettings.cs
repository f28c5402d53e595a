// Stand-in of the host's application settings: they hold the values they were given.
using System.Collections.Generic;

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

        public void Set(string key, object value)
        {
            lock (_values)
                _values[key] = value;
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
