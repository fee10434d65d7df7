/*
 * Runs DICOM mapping on a background worker thread. Each pass asks the DICOMMapping instance to
 * process pending portions, repeats at once while work was done, and otherwise sleeps for the
 * configured poll interval. On abort or an unhandled error it clears the started flag, lets the
 * mapper react through OnMapperStop and calls Stop.
 */
using System;
using System.Configuration;
using System.Threading;

using HL7MSG;
using DICOMMapperLib;

namespace HL7Service
{
	public class DICOMMapperThread : ThreadBase
	{
		/// <summary>
		/// Set when the worker method begins and cleared on abort or failure; exposed read-only
		/// through IsStarted.
		/// </summary>
		bool _IsStarted = false;
		public bool IsStarted
		{
			get 
			{ 
				return _IsStarted; 
			}
		}

		DICOMMapping _DMap = null;

		public DICOMMapperThread(Configuration config, string exeLocation)
			: base("DICOM Mapper", config)
		{
			_config = config;
			_DMap = new DICOMMapping(config, exeLocation);
		}

		protected override void ServiceWorkerMethod()
		{
			_IsStarted = true;
			try
			{
				bool proceded = false;
				while (!isStopped)
				{
					Logger.Information("DICOM mapper thread started.", (int)EventIDs.ThreadStarted);
					while (!isStopped)
					{
						try
						{
							if (_DMap != null)
								proceded = _DMap.ProccessPortions();
							// A pass that did work loops straight back without sleeping, so a
							// backlog drains without waiting.
							if (proceded)
								continue;

							// The 30-second default is kept when OutPollSeconds is missing or not
							// an integer, because the empty catch swallows both errors; a value of
							// "5" gives a 5000 ms sleep.
							int sl = 30;
							try
							{
								sl = Convert.ToInt32(_config.AppSettings.Settings["OutPollSeconds"].Value);
							}
							catch
							{
							}
							Thread.Sleep(sl * 1000);
						}
						catch (ThreadAbortException e)
						{
							Logger.Information(_ThreadName + ": Aborting. "+ e.Message, (int)EventIDs.ThreadAborting);
							_IsStarted = false;
							_WorkerThread.Abort();
							if (_DMap != null) _DMap.OnMapperStop();
							Stop();
						}
						catch (Exception ex)
						{
							// Any other error is logged, and the inner loop goes on to the next
							// pass.
							Logger.Error(_ThreadName + ": ", ex, (int)EventIDs.ServiceWorkerMethodError);
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
				_IsStarted = false;
				if (_DMap != null) _DMap.OnMapperStop();
				Stop();
			}
			catch (Exception ex)
			{
				_IsStarted = false;
				Logger.Error("An error occured in DICOM Mapper Thread main loop: ", ex, (int)EventIDs.ThreadAborting);
				if (_DMap != null) _DMap.OnMapperStop();
				Stop();
			}
		}

	}
}
