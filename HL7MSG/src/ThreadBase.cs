/*
 * Common base for the service's worker threads: it holds the configuration and the worker thread,
 * runs the overridable ServiceWorkerMethod on a new thread in Start, and ends it in Stop by
 * raising a stop flag and aborting the thread. The flag is static, so every ThreadBase instance
 * shares it: Stop on any one signals all worker loops, and Start on any one clears the flag for
 * all. It also parses hex byte strings used as message envelope prefixes and suffixes.
 */
using System;
using System.Threading;
using HL7Library;
using IHL7;
using System.Configuration;

namespace HL7MSG
{
	/// <summary>
	/// Base class for all threads
	/// </summary>
	public class ThreadBase : IThreadInterface
	{
		#region Member Variables
        protected static bool isStopped = false;
		protected Thread _WorkerThread;
		protected Configuration _config;
        public static bool IsRunning 
        {
            get { return !isStopped; }
        }
        protected string _ThreadName = "";
		#endregion

		#region Constructor
		/// <summary>
		/// Creats the ThreadBase instance
		/// </summary>
        public ThreadBase(string threadName, Configuration config                                                                                                                                                                                                         )
		{
            _ThreadName = threadName;
			_config = config;
		}
		#endregion

        /// <summary>
        /// Resets configuration.
        /// </summary>
        public void ResetConfig(Configuration config)
        {
            // Later ConfigurationHandler reads in subclasses pick up the new configuration; a
            // running loop is not restarted.
            _config = config;
        }

        // To be overridden in descendants
        protected virtual void ServiceWorkerMethod()
        { 
        }

        #region Public Functions
		/// <summary>
		/// Starts the thread. Creats new thread if it's not exist or its state is Unstarted or Stopped.
		/// </summary>
		public void Start()
		{
            isStopped = false;
			// A thread that is still running is kept, so a second Start only clears the stop flag;
			// an unstarted or finished thread is replaced by a new one.
			if( _WorkerThread == null || (_WorkerThread.ThreadState & (System.Threading.ThreadState.Unstarted | System.Threading.ThreadState.Stopped)) != 0 )
			{
				_WorkerThread = new Thread(new ThreadStart(ServiceWorkerMethod));
				_WorkerThread.Start();
			}
		}

		/// <summary>
		/// Stops the thread
		/// </summary>
		public void Stop()
		{
            isStopped = true;
            // Errors from Abort are ignored, and the stop is logged only when a live thread was
            // found.
            if ( _WorkerThread != null && _WorkerThread.IsAlive )
			{
                try
                {
                    _WorkerThread.Abort();
                }
                catch (Exception)
                {
                }
                Logger.Information(_ThreadName + " thread stopped.", (int)EventIDs.ThreadStopped);
			}
		}

        /// <summary>
		/// Logs that the thread is paused
		/// </summary>
		public void Pause()
		{
                // Pause and Resume only write log entries; the worker thread keeps running.
                Logger.Information(_ThreadName + " thread paused.", (int)EventIDs.ThreadPaused);
		}

		/// <summary>
		/// Logs that the thread is resumed
		/// </summary>
		public void Resume()
		{
                Logger.Information(_ThreadName + " thread resumed.", (int)EventIDs.ThreadResumed);
		}
		#endregion
        #region private
        protected void CheckAndGetPrefixSuffix(ref byte[] PrefSuff, string StrToParse)
        {
            try
            {
                // Parses space-separated hex bytes in two passes, first counting the non-empty
                // pieces and then converting them, so repeated spaces are skipped: "0A  FF" gives
                // {0x0A, 0xFF}, and an empty string gives an empty array. Invalid hex or a null
                // string is rethrown as a plain Exception that carries only the original message.
                string[] BytesStr = StrToParse.Split(' ');
                int ArraySize = 0;
                for (int i = 0; i < BytesStr.Length; i++)
                {
                    if (BytesStr[i] != "")
                        ArraySize++;
                }
                PrefSuff = new byte[ArraySize];
                ArraySize = 0;
                for (int i = 0; i < BytesStr.Length; i++)
                {
                    if (BytesStr[i] != "")
                    {
                        PrefSuff[ArraySize] = Convert.ToByte(BytesStr[i], 16);
                        ArraySize++;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion
	}
}
