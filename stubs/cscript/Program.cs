// Stand-in for the Windows script host (cscript.exe) running eventquery.vbs, which Mono can't run:
// "cscript eventquery.vbs /fo TABLE /r <count> [/v] /l <log>" prints the newest <count> entries of
// the event log <log> as a table, newest first, read from Mono's local event-log store (the
// MONO_EVENTLOG_TYPE=local:<dir> that the programs writing the log run with). /v adds the
// description. Another script, or no script file in the working directory, is refused.
using System;
using System.Diagnostics;
using System.IO;

namespace CScript
{
    class Program
    {
        static int Main(string[] args)
        {
            string script = args.Length > 0 ? args[0] : "";
            if (Path.GetFileName(script).ToLower() != "eventquery.vbs" || !File.Exists(script))
            {
                Console.Error.WriteLine("cscript: can't run script file \"" + script + "\"");
                return 1;
            }
            string log = Option(args, "/l", "Application");
            int count = int.Parse(Option(args, "/r", "100"));
            bool verbose = Array.IndexOf(args, "/v") >= 0;
            if (Option(args, "/fo", "TABLE").ToUpper() != "TABLE" || !EventLog.Exists(log))
            {
                Console.Error.WriteLine("ERROR: no table of the log \"" + log + "\" can be listed");
                return 1;
            }

            EventLogEntryCollection entries = new EventLog(log).Entries;
            string row = "{0,-12} {1,-6} {2,-22} {3,-15} {4,-15}" + (verbose ? " {5}" : "");
            Console.WriteLine("Listing the events in '{0}' log of host '{1}'", log, Environment.MachineName);
            Console.WriteLine();
            Console.WriteLine(row, "Type", "Event", "Date Time", "Source", "ComputerName", "Description");
            Console.WriteLine(row, new string('=', 12), new string('=', 6), new string('=', 22), new string('=', 15), new string('=', 15), new string('=', 11));
            for (int i = entries.Count - 1; i >= 0 && i >= entries.Count - count; i--)
            {
                EventLogEntry entry = entries[i];
                Console.WriteLine(row, entry.EntryType, entry.InstanceId, entry.TimeGenerated.ToString("yyyy-MM-dd HH:mm:ss"),
                    entry.Source, entry.MachineName, entry.Message.Replace("\r", "").Replace("\n", " "));
            }
            if (entries.Count == 0)
                Console.WriteLine("INFO: No records available.");
            return 0;
        }

        /// <summary>The value that follows the switch name, or the default.</summary>
        static string Option(string[] args, string name, string defaultValue)
        {
            for (int i = 1; i < args.Length - 1; i++)
            {
                if (args[i].ToLower() == name)
                    return args[i + 1];
            }
            return defaultValue;
        }
    }
}
