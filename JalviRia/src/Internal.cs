/*
 * Gathers process-wide state and the logging front end: four service objects, startup flags and a
 * family of log methods. A call enters through LogMessage or a per-level method, which sends the
 * text to WriteMsg when DebugRun is set and to Logger.LogThis when WriteToFile or WriteANYMessages
 * is set. WriteMsg then applies its own gates. It queues a prefixed TLog entry under a lock when
 * ClientUIDebug is set, and prints a tagged console line when ConsolenLog is set. Exception
 * overloads given a null exception hand off to the plain overload of the same level.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using syrotor.logging;

namespace JalviRia
{
    internal class Internal
    {
        /// <summary>
        /// Static initializers create these once, when the type initializes, and every caller then
        /// shares them through these static fields.
        /// </summary>
        internal static JalviRia.Service.Filemanager IFilemanager = new JalviRia.Service.Filemanager();
        internal static JalviRia.Service.OAuthManager IOAuth = new JalviRia.Service.OAuthManager();
        internal static JalviRia.Service.SConfigurator SConfigurator = new JalviRia.Service.SConfigurator();
        internal static JalviRia.Service.ProxySetter ProxySetter = new JalviRia.Service.ProxySetter();

        public static bool ShutdownProgress { get; set; }

        /// <summary>
        /// Returns the parsed value only when the text is non-blank, passes Validater.Numbers and
        /// parses as a UInt32 above zero. Every other case returns 0, so 0 doubles as the failure
        /// result. For example "42" gives 42, while "0", "" and "4294967296" (beyond
        /// UInt32.MaxValue, so TryParse fails) all give 0.
        /// </summary>
        public static uint TryGetNumber(string test)
        {
            if (!string.IsNullOrWhiteSpace(test) && Validater.Numbers(test))
            {
                uint ret = 0;
                if (UInt32.TryParse(test, out ret))
                {
                    if (ret > 0)
                        return ret;
                }
            }
            return 0;
        }

        public static string SOCKETENDPOINT { get; set; }
        public static string OAUTHENDPOINT { get; set; }
        public static bool DebugRun { get; set; }
        /// <summary>
        /// Builds a "file line N" header from one stack frame, then a blank line, the exception's
        /// Source and Message, another blank line, and the full e.ToString() text, which includes
        /// inner exceptions and the stack trace.
        /// </summary>
        public static string ExceptionToString(Exception e)
        {
            StackTrace st = new StackTrace(e, true);
            var frame = st.GetFrame(2);
            string file = frame != null ? frame.GetFileName() : "?";
            int line = frame != null ? frame.GetFileLineNumber() : 0;
            StringBuilder sb = new StringBuilder(String.Format("{0} line {1}", file, line));
            sb.AppendLine("");
            sb.AppendLine(String.Format("[Source] {0} : [Message] {1}", e.Source, e.Message));
            sb.AppendLine("");
            sb.AppendLine(e.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// When true, each per-level log method forwards to Logger.LogThis even if its caller
        /// passed WriteToFile as false.
        /// </summary>
        public static bool WriteANYMessages { get; set; }
        internal static bool ConsolenLog { get; set; }
        /// <summary>
        /// Gates only the on-screen queue in WriteMsg, while ConsolenLog gates the console copy
        /// separately. The log methods reach WriteMsg only while DebugRun is set.
        /// </summary>
        internal static bool ClientUIDebug { get; set; }

        /// <summary>
        /// Queue&lt;T&gt; is not thread-safe, and volatile only covers reads of the field reference,
        /// so it is only enqueued, or dequeued, under lock (TLogQueue).
        /// </summary>
        internal static volatile System.Collections.Generic.Queue<TLog> TLogQueue = new System.Collections.Generic.Queue<TLog>();
        internal static bool ThreadsActive = true;

        /// <summary>
        /// One on-screen debug line: the time it was queued and the prefixed text.
        /// </summary>
        public struct TLog
        {
            public DateTime Time;
            public string Text;
        }

        /// <summary>
        /// ColState picks the tag: 0 Debug, 1 Info, 2 Warn, 3 Error, 4 Fatal, 5 Verbose. Any other
        /// value matches no check, so nothing is queued or printed. The queue and console outputs
        /// are independent, so both, one or neither may happen.
        /// </summary>
        public static void WriteMsg(string Message, int ColState = 0)
        {
            if (ClientUIDebug)
            {
                // Locking on the queue object serialises these enqueues with dequeues that lock
                // the same object. Each entry takes its own timestamp from DateTime.Now.
                lock (TLogQueue)
                {
                    if (ColState == 0)
                        TLogQueue.Enqueue(new TLog() { Time = DateTime.Now, Text = "^7[Debug] ^0" + Message });
                    if (ColState == 1)
                        TLogQueue.Enqueue(new TLog() { Time = DateTime.Now, Text = "^0[Info] ^0" + Message });
                    if (ColState == 2)
                        TLogQueue.Enqueue(new TLog() { Time = DateTime.Now, Text = "^3[Warn] ^0" + Message });
                    if (ColState == 3)
                        TLogQueue.Enqueue(new TLog() { Time = DateTime.Now, Text = "^1[Error] ^0" + Message });
                    if (ColState == 4)
                        TLogQueue.Enqueue(new TLog() { Time = DateTime.Now, Text = "^8[Fatal] ^0" + Message });
                    if (ColState == 5)
                        TLogQueue.Enqueue(new TLog() { Time = DateTime.Now, Text = "^0[Verbose] ^0" + Message });
                }
            }
            // Console lines carry the short time and a three-letter tag, e.g. ColState 2 prints
            // "[time - WAR - ]: text", and end with an explicit CR LF.
            if (ConsolenLog)
            {
                if (ColState == 0)
                    Console.Write("[" + DateTime.Now.ToShortTimeString() + " - DBG - ]: " + Message + "\r\n");
                if (ColState == 1)
                    Console.Write("[" + DateTime.Now.ToShortTimeString() + " - INF - ]: " + Message + "\r\n");
                if (ColState == 2)
                    Console.Write("[" + DateTime.Now.ToShortTimeString() + " - WAR - ]: " + Message + "\r\n");
                if (ColState == 3)
                    Console.Write("[" + DateTime.Now.ToShortTimeString() + " - ERR - ]: " + Message + "\r\n");
                if (ColState == 4)
                    Console.Write("[" + DateTime.Now.ToShortTimeString() + " - FAT - ]: " + Message + "\r\n");
                if (ColState == 5)
                    Console.Write("[" + DateTime.Now.ToShortTimeString() + " - VEB - ]: " + Message + "\r\n");
            }
        }

        // Interface 
        internal static void LogMessage(string Message, LogLevel lvl, bool WriteToFile = true)
        {
            // Maps each LogLevel to its per-level method. There is no default branch, so a level
            // not listed here is ignored.
            switch (lvl)
            {
                case LogLevel.Debug:
                    LogDebugMessage(Message, WriteToFile);
                    break;
                case LogLevel.Error:
                    LogErrorMessage(Message, WriteToFile);
                    break;
                case LogLevel.Fatal:
                    LogFatalMessage(Message, WriteToFile);
                    break;
                case LogLevel.Info:
                    LogInfoMessage(Message, WriteToFile);
                    break;
                case LogLevel.Verbose:
                    LogVerboseMessage(Message, WriteToFile);
                    break;
                case LogLevel.Warn:
                    LogWarnMessage(Message, WriteToFile);
                    break;
            }
        }
        // Interface
        internal static void LogMessage(string Message, LogLevel lvl, Exception e, bool WriteToFile = true)
        {
            // Uses the same mapping as above and passes the exception on, so a null exception ends
            // up in the plain overload of the chosen level.
            switch (lvl)
            {
                case LogLevel.Debug:
                    LogDebugMessage(Message, e, WriteToFile);
                    break;
                case LogLevel.Error:
                    LogErrorMessage(Message, e, WriteToFile);
                    break;
                case LogLevel.Fatal:
                    LogFatalMessage(Message, e, WriteToFile);
                    break;
                case LogLevel.Info:
                    LogInfoMessage(Message, e, WriteToFile);
                    break;
                case LogLevel.Verbose:
                    LogVerboseMessage(Message, e, WriteToFile);
                    break;
                case LogLevel.Warn:
                    LogWarnMessage(Message, e, WriteToFile);
                    break;
            }
        }

        /// <summary>
        /// Execute LogVerboseMessage
        /// </summary>
        internal static void LogVerboseMessage(string Message, bool WriteToFile = true)
        {
            // The on-screen and console copies appear only in a debug run. Even then, WriteMsg
            // still checks ClientUIDebug and ConsolenLog.
            if (DebugRun)
            {
                WriteMsg(Message,5);//verb
            }
            // File logging does not depend on DebugRun. It happens when the caller asks for it, or
            // when WriteANYMessages overrides a false WriteToFile.
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Verbose);
            }
        }


        /// <summary>
        /// Execute LogVerboseMessage
        /// </summary>
        internal static void LogVerboseMessage(string Message, Exception e, bool WriteToFile = true)
        {
            // Null is routed to the plain overload because ExceptionToString builds a StackTrace
            // from the exception, and that constructor rejects null.
            if (e == null)
            {
                LogVerboseMessage(Message, WriteToFile);
                return;
            }
            if (DebugRun)
            {
                // The on-screen copy inlines the full exception text after a colon, while the file
                // copy below passes Message and the exception separately to Logger.LogThis.
                WriteMsg(Message + ": " + ExceptionToString(e), 5);//verb
            }
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Verbose, e);
            }
        }

        /// <summary>
        /// Execute LogDebugMessage
        /// </summary>
        internal static void LogDebugMessage(string Message, bool WriteToFile = true)
        {
            // Debug maps to ColState 0 in WriteMsg, giving the [Debug] queue prefix and the DBG
            // console tag.
            if (DebugRun)
            {
                WriteMsg(Message, 0);//dbg
            }
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Debug);
            }
        }

        /// <summary>
        /// Execute LogDebugMessage
        /// </summary>
        internal static void LogDebugMessage(string Message, Exception e, bool WriteToFile = true)
        {
            if (e == null)
            {
                LogDebugMessage(Message, WriteToFile);
                return;
            }
            if (DebugRun)
            {
                WriteMsg(Message + ": " + ExceptionToString(e), 0);//dbg
            }
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Debug, e);
            }
        }


        /// <summary>
        /// Execute LogWarnMessage
        /// </summary>
        internal static void LogWarnMessage(string Message, bool WriteToFile = true)
        {
            // Warn maps to ColState 2, shown as [Warn] on screen and WAR on the console.
            if (DebugRun)
            {
                WriteMsg(Message, 2);//WARN
            }
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Warn);
            }
        }
        /// <summary>
        /// Execute LogWarnMessage
        /// </summary>
        internal static void LogWarnMessage(string Message, Exception e, bool WriteToFile = true)
        {
            if (e == null)
            {
                LogWarnMessage(Message, WriteToFile);
                return;
            }
            if (DebugRun)
            {
                WriteMsg(Message + ": " + ExceptionToString(e), 2);//WARN
            }
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Warn, e);
            }
        }

        /// <summary>
        /// Execute LogErrorMessage
        /// </summary>
        internal static void LogErrorMessage(string Message, bool WriteToFile = true)
        {
            // Error maps to ColState 3, shown as [Error] on screen and ERR on the console.
            if (DebugRun)
            {
                WriteMsg(Message, 3);//ERR
            }
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Error);
            }
        }

        /// <summary>
        /// Execute LogErrorMessage
        /// </summary>
        internal static void LogErrorMessage(string Message, Exception e, bool WriteToFile = true)
        {
            if (e == null)
            {
                LogErrorMessage(Message, WriteToFile);
                return;
            }
            if (DebugRun)
            {
                WriteMsg(Message + ": " + ExceptionToString(e), 3);//ERR
            }
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Error, e);
            }
        }

        /// <summary>
        /// Execute LogFatalMessage
        /// </summary>
        internal static void LogFatalMessage(string Message, bool WriteToFile = true)
        {
            // Fatal maps to ColState 4, shown as [Fatal] on screen and FAT on the console.
            if (DebugRun)
            {
                WriteMsg(Message, 4);//FATAL
            }
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Fatal);
            }
        }

        /// <summary>
        /// Execute LogFatalMessage
        /// </summary>
        internal static void LogFatalMessage(string Message, Exception e, bool WriteToFile = true)
        {
            if (e == null)
            {
                LogFatalMessage(Message, WriteToFile);
                return;
            }
            if (DebugRun)
            {
                WriteMsg(Message + ": " + ExceptionToString(e), 4);//FATAL
            }
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Fatal, e);
            }
        }

        /// <summary>
        /// Execute LogInfoMessage
        /// </summary>
        internal static void LogInfoMessage(string Message, bool WriteToFile = true)
        {
            // Info maps to ColState 1, shown as [Info] on screen and INF on the console.
            if (DebugRun)
            {
                WriteMsg(Message, 1);//INF
            }
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Info);
            }
        }

        /// <summary>
        /// Execute LogInfoMessage
        /// </summary>
        internal static void LogInfoMessage(string Message, Exception e, bool WriteToFile = true)
        {
            if (e == null)
            {
                LogInfoMessage(Message, WriteToFile);
                return;
            }
            // As in the other exception overloads, ExceptionToString runs only when DebugRun is
            // set, so a non-debug run never builds the stack trace text.
            if (DebugRun)
            {
                WriteMsg(Message + ": " + ExceptionToString(e), 1);//INF
            }
            if (WriteToFile || WriteANYMessages)
            {
                Logger.LogThis(Message, LogLevel.Info, e);
            }
        }
    }
}
