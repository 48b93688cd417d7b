/*
 * Copies every BepInEx log event into a file in the BepInEx root, replaced on each start, with a
 * timestamp, level and source on each line. Start adds the listener; if the file cannot be opened,
 * it only logs a warning.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Logging;

namespace WeaponFramework
{
    internal sealed class DebugLog : ILogListener, IDisposable
    {
        private readonly StreamWriter writer;

        private DebugLog(string path)
        {
            // ReadWrite sharing lets the file be read while open, and AutoFlush writes each line
            // immediately.
            writer = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }

        public static void Start()
        {
            try
            {
                string path = Path.Combine(Paths.BepInExRootPath, "WeaponFramework-debug.log");
                Logger.Listeners.Add(new DebugLog(path));
            }
            catch (Exception e) { Plugin.Log.LogWarning("Couldn't open the debug log: " + e.Message); }
        }

        /// <summary>
        /// Messages mentioning Steamworks are dropped, and any write error is swallowed so the
        /// listener never throws back into the logger.
        /// </summary>
        public void LogEvent(object sender, LogEventArgs e)
        {
            try
            {
                string message = e.Data != null ? e.Data.ToString() : "";
                if (message.IndexOf("Steamworks", StringComparison.Ordinal) >= 0) return;
                writer.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " [" + e.Level + ":" + e.Source.SourceName + "] " + message);
            }
            catch { }
        }

        public void Dispose()
        {
            try { writer.Dispose(); } catch { }
        }
    }
}
