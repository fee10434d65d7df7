/*
 * Writes messages to a Windows event log and also raises them to in-process subscribers. The
 * static constructor prepares the log and its source once; if that fails, Started is false and
 * Write only raises the event. Error flattens an exception, its inner message and its stack trace
 * into one text before it goes through Write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace HL7MSG
{
    public class Logger
    {
        static Logger()
        {
            // Started is set first, so it stays true whenever setup succeeds; any exception, such
            // as lacking the rights to create a source, turns it off.
            _started = true;
            try
            {
                mAppName = "RZHL7Pro";
                if (!(EventLog.Exists(mAppName) && EventLog.SourceExists(mAppName)))
                {
                    // When the source exists but the log does not, the source is registered to
                    // another log and must be deleted before it can be created for this one; when
                    // only the source is missing, it is simply created.
                    if (!EventLog.Exists(mAppName) && EventLog.SourceExists(mAppName))
                    {
                        EventLog.DeleteEventSource(mAppName);
                    }
                    EventLog.CreateEventSource(mAppName, mAppName);
                }
            }
            catch (System.Exception)
            {
                _started = false;
            }
        }
        private static LogEventHandler mLogEvent;
        public static event LogEventHandler LogEvent
        {
            add
            {
                LogEventHandler expected;
                LogEventHandler current = mLogEvent;
                // Lock-free subscribe: the combined delegate is stored only if the field still
                // holds the value it was built from; otherwise the loop retries with the newer
                // value, so concurrent adds and removes are never lost.
                do
                {
                    expected = current;
                    current = System.Threading.Interlocked.CompareExchange(ref mLogEvent, (LogEventHandler)System.Delegate.Combine(expected, value), expected);
                } while ((object)current != (object)expected);
            }
            remove
            {
                LogEventHandler expected;
                LogEventHandler current = mLogEvent;
                do
                {
                    expected = current;
                    current = System.Threading.Interlocked.CompareExchange(ref mLogEvent, (LogEventHandler)System.Delegate.Remove(expected, value), expected);
                } while ((object)current != (object)expected);
            }
        }
        private static bool _started;
        public static bool Started
        {
            get { return _started; }
            set { _started = value; }
        }

        public delegate void LogEventHandler(LogEventArgs e);

        public class LogEventArgs : System.EventArgs
        {
            public string Message;
            public EventLogEntryType Type;
            public LogEventArgs(EventLogEntryType et, string message)
            {
                Type = et;
                Message = message;
            }
        }

        static private string mAppName;


        public static void Write(string message, EventLogEntryType type, int eventID)
        {
            // Texts over 5000 characters are cut to their first 5000 before both the log entry and
            // the event.
            string msg = message.Length > 5000 ? message.Substring(0, 5000) : message;
            if (Started)
            {
                EventLog.WriteEntry(mAppName, msg, type, eventID);
            }
            // The handlers are read once, so another thread that unsubscribes meanwhile can't leave
            // a null to invoke.
            LogEventHandler logEvent = mLogEvent;
            if (logEvent != null)
            {
                logEvent(new LogEventArgs(type, msg));
            }
        }

        public static void Information(string message, int eventID)
        {
            Write(message, EventLogEntryType.Information, eventID);
        }

        public static void Warning(string message, int eventID)
        {
            Write(message, EventLogEntryType.Warning, eventID);
        }

        public static void Error(string message, System.Exception ex, int eventID)
        {
            string fullMessage = message;
            if (ex != null)
            {
                // The newline is added only after a non-empty message, so Error("", ex, id) starts
                // with the exception text; the inner message is capped at 1000 characters.
                fullMessage += (message != "" ? Environment.NewLine : "") + ex.Message;
                if (ex.InnerException != null && ex.InnerException.Message != null && ex.InnerException.Message != "")
                {
                    string innerException = ex.InnerException.Message;
                    if (innerException.Length > 1000)
                    {
                        innerException = innerException.Substring(0, 1000);
                    }
                    fullMessage += Environment.NewLine + innerException;
                }
                fullMessage += Environment.NewLine + ex.StackTrace;
            }
            Write(fullMessage, EventLogEntryType.Error, eventID);
        }

    }
}
