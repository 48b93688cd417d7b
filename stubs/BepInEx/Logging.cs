// Stand-in for the BepInEx mod loader: its logging (log sources, log events, listeners).
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        Error = 2,
        Warning = 4,
        Info = 16,
        All = Error | Warning | Info
    }

    public interface ILogSource
    {
        string SourceName { get; }
    }

    public interface ILogListener
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; protected set; }
        public LogLevel Level { get; protected set; }
        public ILogSource Source { get; protected set; }

        public LogEventArgs(object data, LogLevel level, ILogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        // "[Info   : Weapon Framework] text": the level padded to 7.
        public override string ToString()
        {
            string source = Source != null ? Source.SourceName : "";
            return string.Format("[{0,-7}: {1}] {2}", Level, source, Data);
        }
    }

    // A named log source; every message goes to all of Logger.Listeners.
    public class ManualLogSource : ILogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void Log(LogLevel level, object data)
        {
            var args = new LogEventArgs(data, level, this);
            Logger.Dispatch(this, args);
        }

        public void LogError(object data) { Log(LogLevel.Error, data); }
        public void LogWarning(object data) { Log(LogLevel.Warning, data); }
        public void LogInfo(object data) { Log(LogLevel.Info, data); }
    }

    public static class Logger
    {
        private static readonly List<ILogListener> listeners = new List<ILogListener> { new ConsoleListener() };
        private static ManualLogSource loaderLog;

        // Everything logged by any source reaches each of these.
        public static ICollection<ILogListener> Listeners => listeners;

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }

        // The loader's own messages ("BepInEx" source).
        internal static ManualLogSource LoaderLog
        {
            get
            {
                if (loaderLog == null) loaderLog = CreateLogSource("BepInEx");
                return loaderLog;
            }
        }

        internal static void Dispatch(object sender, LogEventArgs args)
        {
            ILogListener[] now;
            lock (listeners) now = listeners.ToArray();
            foreach (var listener in now)
            {
                // A failing listener must not stop the others or the caller.
                try { listener.LogEvent(sender, args); }
                catch { }
            }
        }
    }

    // Prints each event to the console: "[Info   : Weapon Framework] text".
    public class ConsoleListener : ILogListener
    {
        public LogLevel DisplayedLevels { get; } = LogLevel.All;

        public void LogEvent(object sender, LogEventArgs eventArgs)
        {
            if ((eventArgs.Level & DisplayedLevels) == 0) return;
            Console.Out.WriteLine(eventArgs.ToString());
        }
    }
}
