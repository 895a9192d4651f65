using System;
using System.Diagnostics;

namespace SignalStudio
{
    /// <summary>
    /// A sink for messages. Format arguments are optional: a message without them is written as
    /// given, braces included.
    /// </summary>
    public class LogBase
    {
        public void Info(string format, params object[] args) => Write("Info", Format(format, args));

        public void Warning(string format, params object[] args) => Write("Warning", Format(format, args));

        public void Error(Exception ex) => Write("Error", ex.Message);

        protected virtual void Write(string level, string message)
        {
            Trace.WriteLine(level + ": " + message);
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }

    /// <summary>
    /// The program's log.
    /// </summary>
    public class Log : LogBase
    {
    }
}
