// Stand-in for the outside syrotor.logging library: a plain file log with the members 005 calls.
using System;
using System.IO;

namespace syrotor.logging
{
    /// <summary>
    /// Ordered as the level list of the option page ("---", Fatal, Error, Warn, Info, Verbose, Debug),
    /// so a stored list index is the level. A line passes when its level is at most the log's level;
    /// Test (the log's first line) always passes. Warning and NOTICE are other names of Warn and Info.
    /// </summary>
    public enum LogLevel
    {
        Test = 0,
        Fatal = 1,
        Error = 2,
        Warn = 3,
        Info = 4,
        Verbose = 5,
        Debug = 6,
        Warning = Warn,
        NOTICE = Info,
    }

    public static class LogManager
    {
        internal static readonly object Sync = new object();
        internal static string LogFile;
        internal static LogLevel Level;

        public static LogLevel IntToLogLevel(int level)
        {
            return (LogLevel)Math.Max(0, Math.Min(level, (int)LogLevel.Debug));
        }

        public static void EnableLogSystem(string FilePrefix, string LogPath, LogLevel Level)
        {
            EnableLogSystem(FilePrefix, null, LogPath, Level, 0);
        }

        /// <summary>
        /// Writes from now on to LogPath/[FilePrefix][AppName_]yyyyMMdd.log and deletes the *.log files
        /// of the folder that were last written more than MaxLogDays days ago (0 keeps all).
        /// </summary>
        public static void EnableLogSystem(string FilePrefix, string AppName, string LogPath, LogLevel Level, int MaxLogDays)
        {
            lock (Sync)
            {
                Directory.CreateDirectory(LogPath);
                if (MaxLogDays > 0)
                {
                    foreach (string old in Directory.GetFiles(LogPath, "*.log"))
                    {
                        if (File.GetLastWriteTime(old) < DateTime.Now.AddDays(-MaxLogDays))
                            File.Delete(old);
                    }
                }
                string name = (FilePrefix ?? "") + (string.IsNullOrEmpty(AppName) ? "" : AppName + "_") + DateTime.Now.ToString("yyyyMMdd") + ".log";
                LogFile = Path.Combine(LogPath, name);
                LogManager.Level = Level;
                Logger.ThreadsActive = true;
            }
        }

        public static void ShutDownLogSystem()
        {
            lock (Sync)
                LogFile = null;
        }
    }

    public static class Logger
    {
        /// <summary>The writer is synchronous, so no thread depends on this flag; callers clear it on shutdown.</summary>
        public static bool ThreadsActive = true;

        static readonly string[] Names = { "Test", "Fatal", "Error", "Warn", "Info", "Verbose", "Debug" };

        public static void LogThis(string Message, LogLevel Level)
        {
            LogThis(Message, Level, null);
        }

        public static void LogThis(string Message, LogLevel Level, Exception e)
        {
            lock (LogManager.Sync)
            {
                if (LogManager.LogFile == null || Level > LogManager.Level)
                    return;
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + Names[(int)Level] + "] " + Message + (e != null ? Environment.NewLine + e : "") + Environment.NewLine;
                File.AppendAllText(LogManager.LogFile, line);
            }
        }
    }
}
