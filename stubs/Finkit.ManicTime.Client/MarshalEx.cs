// Stand-in of the host's COM helper: running application objects are those registered here by ProgID.
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int MkEUnavailable = unchecked((int)0x800401E3);
        private static readonly ConcurrentDictionary<string, object> RunningObjects = new();

        public static void Register(string progId, object application)
        {
            if (application == null)
                RunningObjects.TryRemove(progId, out _);
            else
                RunningObjects[progId] = application;
        }

        public static object GetActiveObject(string progId) =>
            RunningObjects.TryGetValue(progId, out var application)
                ? application
                : throw new COMException("Operation unavailable", MkEUnavailable);
    }
}
