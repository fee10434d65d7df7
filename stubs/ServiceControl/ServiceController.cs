// Stand-in for the service control manager (System.ServiceProcess.ServiceController), which Mono does
// not implement: only the members that HL7ServiceConfiguration and UninstallActions call, answered from
// the services that mono-service runs on this machine. mono-service runs the service of N.exe with a
// lock file that holds its process id, /tmp/N.exe.lock by default (or /tmp/N.lock, as the README starts
// the service), so the service named N is running while that process lives, stopped when N.exe is in
// the working directory (the programs run from their folder) and not there otherwise.
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private readonly string _name;

        public ServiceController(string name)
        {
            _name = name;
        }

        /// <summary>Throws InvalidOperationException for a service that is not there.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (RunningProcessId() > 0)
                    return ServiceControllerStatus.Running;
                if (File.Exists(_name + ".exe"))
                    return ServiceControllerStatus.Stopped;
                throw new InvalidOperationException("Service " + _name + " was not found on computer '.'.");
            }
        }

        /// <summary>
        /// Runs N.exe of the working directory with mono-service's host in the background, as the
        /// mono-service script does; the script itself splits a name with spaces.
        /// </summary>
        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("An instance of the service " + _name + " is already running.");
            File.Delete(LockFiles[0]);
            string host = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
            Process.Start("sh", "-c 'exec mono \"$0\" \"$1\" </dev/null >/dev/null 2>&1 &' \"" + host + "\" \"" + _name + ".exe\"").WaitForExit();
        }

        /// <summary>Sends TERM to the mono-service process, which stops the service and ends.</summary>
        public void Stop()
        {
            int pid = RunningProcessId();
            if (pid <= 0)
                throw new InvalidOperationException("Cannot stop " + _name + " service on computer '.'.");
            kill(pid, 15);
        }

        /// <summary>
        /// Polls Status until the service reaches the status; throws TimeoutException when the
        /// time runs out first.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                System.Threading.Thread.Sleep(250);
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        private string[] LockFiles
        {
            get { return new string[] { "/tmp/" + _name + ".exe.lock", "/tmp/" + _name + ".lock" }; }
        }

        /// <summary>The process id in a lock file when that process lives, else 0.</summary>
        private int RunningProcessId()
        {
            foreach (string lockFile in LockFiles)
            {
                int pid;
                if (File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out pid) && Directory.Exists("/proc/" + pid))
                    return pid;
            }
            return 0;
        }

        [DllImport("libc")]
        private static extern int kill(int pid, int signal);
    }
}
