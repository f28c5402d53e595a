// Stand-in of the host's application log: it writes to standard error.
using System;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteInfo(string message, params object[] args) =>
            Console.Error.WriteLine("INFO " + (args.Length == 0 ? message : string.Format(message, args)));

        public static void WriteError(string message) => Console.Error.WriteLine("ERROR " + message);

        public static void WriteError(Exception exception) => WriteError(exception.ToString());

        public static void WriteError(string message, Exception exception) => WriteError(message + " " + exception);
    }
}
