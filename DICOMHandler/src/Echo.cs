using rzdcxLib;

namespace DICOMHandler
{
    /// <summary>
    /// Echo to a TARGET AE
    /// </summary>
    public static class Echo
    {
        /// <summary>
        /// send echo        
        /// </summary>
        /// <param name="LogName">name of the log file (with path)</param>
        /// <param name="LocalAE">Local AE title</param>
        /// <param name="TargetAE">Remote AE title</param>
        /// <param name="Host">IP of the remote AE</param>
        /// <param name="Port">Port of the remote AE</param>
        /// <returns>echo response</returns>
        public static string SendEcho(string LogName, string LocalAE, string TargetAE, string Host, ushort Port, int TimeOut)
        {            
            string msg = string.Empty;
            DCXAPP app;
            app = new DCXAPPClass();
            app.LogLevel = LOG_LEVEL.LOG_ALL;
            // Logging begins before the request so the whole exchange is written to LogName.
            app.StartLogging(LogName);
            app.ConnectionTimeout = TimeOut;
            DCXREQ req = new DCXREQClass();
            try
            {
                req.Echo(LocalAE, TargetAE, Host, Port);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Only COM exceptions become a message; any other exception still reaches the
                // caller.
                msg = "Echo failed: " + ex.Message;
            }
            finally
            {
                // The log is flushed and stopped whether or not the echo fails.
                app.FlushLog();
                app.StopLogging();
            }
            // An empty string means the echo succeeded.
            return msg;
        }
    }
}
