using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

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

        protected internal virtual void Write(string level, string message)
        {
            Trace.WriteLine(level + ": " + message);
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }

    /// <summary>
    /// The program's log. Every message written to it also goes to each registered log.
    /// </summary>
    public class Log : LogBase
    {
        private readonly List<LogBase> registered = new List<LogBase>();

        public void Register(LogBase log)
        {
            lock (registered)
            {
                registered.Add(log);
            }
        }

        protected internal override void Write(string level, string message)
        {
            base.Write(level, message);
            lock (registered)
            {
                registered.ForEach(x => x.Write(level, message));
            }
        }
    }

    /// <summary>
    /// Writes every message to a file, one line each. The file is started afresh with the first
    /// message, unless AppendingEnabled keeps what it already holds; later messages are appended.
    /// </summary>
    public class FileLog : LogBase
    {
        private readonly object gate = new object();
        private bool started;

        public string FileName { get; set; }

        public bool AppendingEnabled { get; set; }

        protected internal override void Write(string level, string message)
        {
            lock (gate)
            {
                using (var writer = new StreamWriter(FileName, started || AppendingEnabled))
                {
                    writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, level, message);
                }
                started = true;
            }
        }
    }
}
