/*
 * Hosts the HL7 engine either as a Windows service or as a console program. OnStart loads and
 * upgrades the executable's configuration, connects the database service, and checks the hot
 * folders and the queue table. It then starts the outbound, inbound and DICOM mapper threads that
 * the configuration enables. OnStop, OnPause and OnContinue forward to whichever threads were
 * created, and custom commands can stop or restart them. The installer class registers the service
 * to start automatically under the LocalSystem account.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;

using System.Threading;
using IHL7;
using HL7MAPPING;
using HL7MSG;
using DAL;
using System.Configuration;
using System.Runtime.InteropServices;

namespace HL7Service
{
	/// <summary>
	/// Laid out in declaration order so it can be passed to the native SetServiceStatus call.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SERVICE_STATUS
	{
		public long dwServiceType;
		public ServiceState dwCurrentState;
		public long dwControlsAccepted;
		public long dwWin32ExitCode;
		public long dwServiceSpecificExitCode;
		public long dwCheckPoint;
		public long dwWaitHint;
	};

	/// <summary>
	/// Values follow the Win32 service state codes.
	/// </summary>
	public enum ServiceState
	{
		SERVICE_STOPPED = 0x00000001,
		SERVICE_START_PENDING = 0x00000002,
		SERVICE_STOP_PENDING = 0x00000003,
		SERVICE_RUNNING = 0x00000004,
		SERVICE_CONTINUE_PENDING = 0x00000005,
		SERVICE_PAUSE_PENDING = 0x00000006,
		SERVICE_PAUSED = 0x00000007,
	}

	/// <summary>
	/// Codes handled by OnCustomCommand; Windows keeps codes below 128 for its own controls.
	/// </summary>
	public enum SimpleServiceCustomCommands
	{
		StopWorker = 128,
		RestartWorker = 129,
		CheckWorker = 130
	}

	public class HL7Service : ServiceBase
	{
		private Configuration _config;
		private IServiceWorker worker;

		/// <summary>
		/// Each thread field stays null unless OnStart enabled and started that thread, which is
		/// why every stop, pause and resume checks for null.
		/// </summary>
		private HL7MSG.ThreadBase inBoundThread;
		private HL7MSG.ThreadBase outBoundThread;
		private HL7MSG.ThreadBase dicomMapperThread;

		private System.ComponentModel.IContainer components;

		[DllImport("ADVAPI32.DLL")]
		public static extern bool SetServiceStatus(IntPtr hServiceStatus,
												   SERVICE_STATUS lpServiceStatus);

		public HL7Service(IServiceWorker sw)
		{
			this.InitializeComponent();

			worker = sw;
		}

		/// <summary>
		/// Reflects the static running state held by ThreadBase, not this instance alone.
		/// </summary>
		static public bool IsRunning
		{
			get { return ThreadBase.IsRunning; }
		}

		static private ManualResetEvent pause = new ManualResetEvent(false);

		public void start()
		{
			// ServiceBase.Run blocks and hands control to the Service Control Manager.
			Run(this);

		}

		public void StartAsConsole(string[] args)
		{
			//Start the service logic
			Console.WriteLine("Starting service...");
			OnStart(args);

			Console.WriteLine("Press <return> to exit");


			// Loops until Enter is pressed or the threads stop running, polling the keyboard every
			// 500 ms so input never blocks the check.
			while (IsRunning)
			{
				if (Console.KeyAvailable && Console.ReadKey().Key == ConsoleKey.Enter)
					break;
				Thread.Sleep(500);
			}

			Console.WriteLine("Stopping ...");
			OnStop();

		}

		protected override void OnStart(string[] args)
		{
			try
			{
				Logger.Information("Service getting started!", (int)EventIDs.ServiceStarting);

				// The folder is the first command-line argument up to and including its last
				// backslash, and HL7Service.exe's configuration is opened from that folder.
				string currentAppNameWithPath = (Environment.GetCommandLineArgs())[0];
				currentAppNameWithPath = currentAppNameWithPath.Remove(currentAppNameWithPath.LastIndexOf("\\") + 1);
				string currentServiceExe = currentAppNameWithPath + "HL7Service.exe";

				_config = ConfigurationManager.OpenExeConfiguration(currentServiceExe);

				// Each upgrade returns true when it rewrote the file, and the configuration is
				// then reopened so later steps read the new contents; the upgrades run in version
				// order.
				if (ConfigurationHandler.UpgradeConfigFileToVersion1_3(ref _config, true))
					_config = ConfigurationManager.OpenExeConfiguration(currentServiceExe);

				if (ConfigurationHandler.UpgradeConfigFileToVersion1_4(ref _config, true))
					_config = ConfigurationManager.OpenExeConfiguration(currentServiceExe);

				if (ConfigurationHandler.UpgradeConfigFileToVersion2_2(ref _config, true))
					_config = ConfigurationManager.OpenExeConfiguration(currentServiceExe);

				ConfigurationHandler.UpgradeConfigFileToVersion2_3(ref _config, true);

				ConfigurationHandler confH = new ConfigurationHandler(_config);

				// The database service is loaded before the queue table check that uses it, with
				// the provider named on the HL7ConnectionString entry.
				DBService.LoadCurrentDBService(confH.ConnectionString, _config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName, true);

				// A configured hot folder that does not exist stops startup before any thread is
				// created.
				if (confH.IsIncomingHotFolder)
				{
					if (!System.IO.Directory.Exists(confH.IncomingHotFolderPath))
						throw new ApplicationException("Incoming foler does not exist: " + confH.IncomingHotFolderPath);
				}

				if (confH.IsOutgoingHotFolder)
				{
					if (!System.IO.Directory.Exists(confH.OutgoingHotFolderPath))
						throw new ApplicationException("Outgoing foler does not exist: " + confH.OutgoingHotFolderPath);
				}

                // The creator is built without loading tables, and its queue table check makes a
                // missing or malformed table fail startup before the outbound thread starts.
                MappingMessageCreator mmc = new MappingMessageCreator(_config, false);
				mmc.CheckQueueTable();

				if (confH.OutboundEnabled)
				{
					outBoundThread = new OutboundThread(mmc, _config);
					outBoundThread.Start();
				}

				if (confH.InboundEnabled)
				{
					inBoundThread = new InboundThread(new MappingMessageProcessor(_config, false), _config);
					inBoundThread.Start();
				}

				if (confH.RunDICOMMApping)
				{
					// The DICOM mapper reads its own configuration, that of DICOMMapper.exe in the
					// same folder.
					string currentDICOMMapperExe = currentAppNameWithPath + "DICOMMapper.exe";

					Configuration configDM = ConfigurationManager.OpenExeConfiguration(currentDICOMMapperExe);

					dicomMapperThread = new DICOMMapperThread(configDM, currentAppNameWithPath);
					dicomMapperThread.Start();
				}

			}
			catch (Exception ex)
			{
				// Threads that already started are stopped and the exception is rethrown, so the
				// start is reported as failed.
				Logger.Error("Service failed to start: ", ex, (int)EventIDs.ServiceNotStarted);
				if (inBoundThread != null) inBoundThread.Stop();
				if (outBoundThread != null) outBoundThread.Stop();
				if (dicomMapperThread != null) dicomMapperThread.Stop();
				throw;
			}

			Logger.Information("Service started!", (int)EventIDs.ServiceStarted);

		}



		protected override void OnStop()
		{
			// The worker given to the constructor is cast to RZHL7Service; its StartAsService flag
			// tells whether the Service Control Manager is in charge.
			RZHL7Service rz = worker as RZHL7Service;

			// Extra stop time is requested only when running under the Service Control Manager.
			// Mono's service host does not implement the request, and the stop goes on without it.
			if (rz.StartAsService == true)
			{
				try
				{
					// Asks the Service Control Manager for 4000 ms more before the stop counts as
					// hung.
					this.RequestAdditionalTime(4000);
				}
				catch (NotImplementedException)
				{
				}
			}

			if (inBoundThread != null) inBoundThread.Stop();
			if (outBoundThread != null) outBoundThread.Stop();
			if (dicomMapperThread != null) dicomMapperThread.Stop();
				
			Logger.Information("Service stopped", (int)EventIDs.ServiceStopped);

		}

		protected override void OnPause()
		{
			if (inBoundThread != null) inBoundThread.Pause();
			if (outBoundThread != null) outBoundThread.Pause();
			if (dicomMapperThread != null) dicomMapperThread.Pause();

			Logger.Information("Service paused", (int)EventIDs.ServicePaused);
		}

		protected override void OnContinue()
		{
			if (inBoundThread != null) inBoundThread.Resume();
			if (outBoundThread != null) outBoundThread.Resume();
			if (dicomMapperThread != null) dicomMapperThread.Resume();

			Logger.Information("Service resumed", (int)EventIDs.ServiceResumed);
		}

		/// <summary>
		/// Command 128 stops the threads and 129 reruns OnStart from scratch with null arguments
		/// when they are stopped.
		/// Command 130 is accepted and ignored; any other code only logs the time.
		/// </summary>
		protected override void OnCustomCommand(int command)
		{
			//Log some information
			DateTime ct = DateTime.Now;
			Logger.Information(ct.ToLongTimeString() + " - Custom command received: " + command, (int)EventIDs.ServiceCustomCommandReceived);
			switch (command)
			{
				//user custom commands are usually 128 - 255... hence:
				case (int)SimpleServiceCustomCommands.StopWorker: { OnStop(); break; } //Will stop service when command = 128
				// IsRunning prevents a second set of threads from being started while the first is
				// still running.
				case (int)SimpleServiceCustomCommands.RestartWorker: { if (!IsRunning) OnStart(null); break; } //Will start service when command = 129
				case (int)SimpleServiceCustomCommands.CheckWorker: { break; }
				default:
					{
						Logger.Information(DateTime.Now.ToLongTimeString(), (int)EventIDs.ServiceCustomCommandExecuted);
						break;
					}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// HL7Service
			// 
			this.AutoLog = true;
			this.CanPauseAndContinue = true;
			this.CanHandleSessionChangeEvent = false;
			this.CanShutdown = true;
			this.ServiceName = "HL7Service";

		}

	}

	/// <summary>
	/// Found by installer tools through RunInstaller(true); the ServiceName set here must match the
	/// one the service sets for itself, "HL7Service".
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		private System.ComponentModel.IContainer components;
		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
		private System.ServiceProcess.ServiceInstaller serviceInstaller1;

		public ProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
			// 
			// serviceProcessInstaller1
			// 
			this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.serviceProcessInstaller1.Password = null;
			this.serviceProcessInstaller1.Username = null;
			// 
			// serviceInstaller1
			// 
			this.serviceInstaller1.Description = "HL7 Messaging Service. This service is an interface engine that can send and recie" +
				"ve data from/to a database using HL7 protocol over TCP/IP.";
			this.serviceInstaller1.DisplayName = "HL7 Runtime Service";
			this.serviceInstaller1.ServiceName = "HL7Service";
			this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			this.serviceInstaller1.Description = "SOLVINIX Software Services HL7Kit2017 Runtime Service. Sends and recieves HL7 Messages " +
				"over TCP/IP or using hot folders.";
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

		}
		#endregion
	}
}
