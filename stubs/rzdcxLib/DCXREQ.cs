// Stand-in for the network part of the rzdcx toolkit (a COM library that can't be had here), with only
// the members DICOMHandler.Echo calls: dcmtk's echoscu sends the C-ECHO, and its log goes to the log file.
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace rzdcxLib
{
    public enum LOG_LEVEL { LOG_ALL }

    public interface DCXAPP
    {
        LOG_LEVEL LogLevel { set; }
        int ConnectionTimeout { set; }
        void StartLogging(string file);
        void FlushLog();
        void StopLogging();
    }

    /// <summary>The toolkit's settings, shared by every request of the process.</summary>
    public class DCXAPPClass : DCXAPP
    {
        internal static LOG_LEVEL? Level;
        internal static int Timeout;
        internal static string LogFile;
        internal static readonly StringBuilder Log = new StringBuilder();

        public LOG_LEVEL LogLevel { set { Level = value; } }
        /// <summary>Seconds to wait for the peer; 0 waits as long as dcmtk does.</summary>
        public int ConnectionTimeout { set { Timeout = value; } }
        public void StartLogging(string file) { LogFile = file; }

        public void FlushLog()
        {
            lock (Log)
            {
                if (LogFile != null) File.AppendAllText(LogFile, Log.ToString());
                Log.Length = 0;
            }
        }

        public void StopLogging() { FlushLog(); LogFile = null; }
    }

    public interface DCXREQ
    {
        void Echo(string localAE, string targetAE, string host, ushort port);
    }

    public class DCXREQClass : DCXREQ
    {
        /// <summary>Sends a C-ECHO; a failure throws COMException with dcmtk's error.</summary>
        public void Echo(string localAE, string targetAE, string host, ushort port)
        {
            string args = string.Format("-aet \"{0}\" -aec \"{1}\"", localAE, targetAE);
            if (DCXAPPClass.Timeout > 0) args += string.Format(" -to {0} -ta {0} -td {0}", DCXAPPClass.Timeout);
            if (DCXAPPClass.Level == LOG_LEVEL.LOG_ALL) args += " -ll trace";
            MemoryStream output;
            string messages;
            int exit = Dcmtk.Run("echoscu", args + " \"" + host + "\" " + port, out output, out messages);
            if (DCXAPPClass.LogFile != null) lock (DCXAPPClass.Log) DCXAPPClass.Log.Append(messages);
            if (exit == 0) return;
            var errors = new StringBuilder();
            foreach (string line in messages.Split('\n'))
                if (line.StartsWith("E: ") || line.StartsWith("F: ")) errors.Append(errors.Length > 0 ? "; " : "").Append(line.Substring(3).Trim());
            throw new COMException(errors.Length > 0 ? errors.ToString() : "echoscu ended with " + exit);
        }
    }
}
