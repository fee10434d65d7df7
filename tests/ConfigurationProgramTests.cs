/*
 * Runs the service configuration program, a compiled host for its log form, HL7Service and
 * UninstallActions as separate mono processes. It drives their windows with xdotool, each test on
 * a private Xvfb display that Display starts and kills. Display gives every program it starts the
 * same DISPLAY, a PATH with bin/ first and, when asked, one local event-log folder, so a service
 * run and a later log view read the same log. ConfigurationMainFormTests instead builds MainForm
 * inside the test process, with the working directory switched to a copy of the service's files.
 * It then reads the saved configuration back through ConfigurationHandler.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using HL7MSG;
using HL7ServiceConfiguration;
using Xunit;

namespace HL7Engine.Tests
{
    /// <summary>
    /// The service configuration program as its users run it: from bin/, with cscript.exe of
    /// bin/ on the PATH, here on an X display of its own so that only its windows are found (by
    /// their names, with xdotool).
    /// </summary>
    public class ConfigurationProgramTests
    {
        /// <summary>
        /// Owns one Xvfb server for the life of a test, so window searches see only that test's
        /// programs.
        /// </summary>
        sealed class Display : IDisposable
        {
            readonly Process _xvfb;
            public readonly string Name;

            public Display()
            {
                // Xvfb takes a free display number and writes it once it is ready
                _xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"exec Xvfb -displayfd 1 -screen 0 1024x768x24 2>/dev/null\"")
                    { UseShellExecute = false, RedirectStandardOutput = true });
                // With -displayfd 1, Xvfb prints the number it chose once it accepts clients.
                // Reading that line both waits for the server and yields the name, e.g. "99" gives
                // ":99". Tests running at the same time therefore never share a display.
                Name = ":" + _xvfb.StandardOutput.ReadLine();
            }

            /// <summary>
            /// Starts a program of bin/ (or of another folder) with mono on this display, with the
            /// event log kept in eventLog.
            /// </summary>
            public Process Start(string exe, string args, string folder = null, string eventLog = null)
            {
                // The working directory defaults to bin/, because the programs open their files
                // relative to it, e.g. HL7Service.exe.config.
                var psi = new ProcessStartInfo("mono", exe + " " + args)
                {
                    WorkingDirectory = folder ?? Programs.Bin, UseShellExecute = false,
                    RedirectStandardOutput = true, RedirectStandardError = true
                };
                psi.EnvironmentVariables["DISPLAY"] = Name;
                // Makes Mono match file paths case-insensitively and accept backslashes, so
                // Windows-style paths in the programs resolve on Linux.
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                // bin/ goes first so that bin's cscript.exe is found ahead of any other program of
                // that name.
                psi.EnvironmentVariables["PATH"] = Programs.Bin + ":" + Environment.GetEnvironmentVariable("PATH");
                // Mono's local event log keeps its entries as files in this folder. A writer and a
                // later reader share entries only when both get the same folder.
                if (eventLog != null) psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventLog;
                return Process.Start(psi);
            }

            /// <summary>Runs xdotool on this display and returns its output (a window id for search).</summary>
            public string Xdo(string args)
            {
                var psi = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true };
                psi.EnvironmentVariables["DISPLAY"] = Name;
                using (Process p = Process.Start(psi))
                {
                    // Output reading starts before the wait so that xdotool can't block on a full
                    // pipe. A run over 20 s is killed and turned into a TimeoutException instead
                    // of hanging the test.
                    var output = p.StandardOutput.ReadToEndAsync();
                    if (!p.WaitForExit(20000)) { p.Kill(); throw new TimeoutException("xdotool " + args); }
                    return output.Result.Trim();
                }
            }

            public string WaitForWindow(string name)
            {
                // --sync makes xdotool wait until a matching window exists. The ^ and $ anchors
                // make "Register" match only a window with exactly that title.
                return Xdo("search --sync --name \"^" + name + "$\"");
            }

            public void Dispose()
            {
                // Waiting for the exit makes sure the server is gone before the next test starts
                // one.
                _xvfb.Kill();
                _xvfb.WaitForExit();
            }
        }

        /// <summary>
        /// Requires bin/ without HL7KitPro.Lic, so the Register dialog comes first. After the error
        /// box is confirmed, the program must end with code 0 and print no exception.
        /// </summary>
        [Fact]
        public void StartWithoutLicenceShowsRegisterThenRefuses()
        {
            Assert.False(File.Exists(Path.Combine(Programs.Bin, "HL7KitPro.Lic")));
            using (var display = new Display())
            using (Process program = display.Start("HL7ServiceConfiguration.exe", ""))
            {
                // The click point below is the button's centre relative to the dialog: 387 + 85/2
                // ≈ 429 and 230 + 25/2 ≈ 242.
                string register = display.WaitForWindow("Register");
                // EVALUATE (the middle of the button, at 387,230 and 85x25 in the dialog)
                display.Xdo("mousemove --window " + register + " 429 242 click 1");
                // "Your application hasn't been activated!", the only error box of that path
                string refused = display.WaitForWindow("HL7 Service Configuration error");
                // Checked while the error box is still up: the program must not end before the
                // user confirms it.
                Assert.False(program.HasExited);
                display.Xdo("key --window " + refused + " Return");
                Assert.True(program.WaitForExit(20000));
                Assert.Equal(0, program.ExitCode);
                Assert.DoesNotContain("Exception", program.StandardError.ReadToEnd());
            }
        }

        /// <summary>
        /// The second instance, started with -m, must end by itself with code 0 while the first
        /// keeps running. The first is then killed, since nothing would close its Register dialog.
        /// </summary>
        [Fact]
        public void ASecondStartFindsTheFirstAndEnds()
        {
            using (var display = new Display())
            using (Process first = display.Start("HL7ServiceConfiguration.exe", ""))
            {
                // Waiting for the first window ensures that the first instance is up before the
                // second one starts.
                display.WaitForWindow("Register");
                using (Process second = display.Start("HL7ServiceConfiguration.exe", "-m"))
                {
                    Assert.True(second.WaitForExit(20000));
                    Assert.Equal(0, second.ExitCode);
                }
                Assert.False(first.HasExited);
                first.Kill();
            }
        }

        /// <summary>
        /// A service run without a licence writes an error to a fresh event-log folder.
        /// LogEventForm, hosted by a compiled ShowLog.exe, must then list that entry, with
        /// identical text whether started from its own folder or from another.
        /// </summary>
        [Fact]
        public void LogEventFormShowsWhatTheServiceLogged()
        {
            string eventLog = Programs.NewFolder("eventlog"), output, elsewhere;
            using (var display = new Display())
            {
                // without a licence the service logs why it doesn't start
                using (Process service = display.Start("HL7Service.exe", "", null, eventLog))
                    Assert.True(service.WaitForExit(20000));

                // the form, as MainForm opens it, in a program beside HL7ServiceConfiguration.exe and eventquery.vbs
                string dir = Programs.NewFolder("logview");
                // mcs needs HL7ServiceConfiguration.exe beside ShowLog.cs to reference it, and the
                // cscript program refuses to run when eventquery.vbs is not found.
                foreach (string f in new[] { "HL7ServiceConfiguration.exe", "eventquery.vbs" })
                    File.Copy(Path.Combine(Programs.Bin, f), Path.Combine(dir, f));
                // ShowLog prints txtLog once the form is shown and then closes it. The process
                // therefore ends by itself, and its standard output is the log text.
                File.WriteAllText(Path.Combine(dir, "ShowLog.cs"),
                    "class ShowLog { static void Main() { var form = new HL7ServiceConfiguration.LogEventForm();" +
                    " form.Shown += (s, e) => { System.Console.Write(form.Controls[\"txtLog\"].Text); form.Close(); };" +
                    " System.Windows.Forms.Application.Run(form); } }");
                Assert.Equal(0, Programs.Run("/usr/lib/mono/4.5/mcs.exe", "-r:System.Windows.Forms -r:HL7ServiceConfiguration.exe ShowLog.cs", dir, out output));
                using (Process showLog = display.Start("ShowLog.exe", "", dir, eventLog))
                {
                    // Standard output is read to the end before the wait, so a long log can't fill
                    // the pipe and keep the process from exiting.
                    output = showLog.StandardOutput.ReadToEnd();
                    Assert.True(showLog.WaitForExit(20000));
                }
                // started from another folder, as through a shortcut
                using (Process showLog = display.Start(Path.Combine(dir, "ShowLog.exe"), "", Programs.NewFolder("elsewhere"), eventLog))
                {
                    elsewhere = showLog.StandardOutput.ReadToEnd();
                    Assert.True(showLog.WaitForExit(20000));
                }
            }
            Assert.Contains("Listing the events in 'RZHL7Pro' log", output);
            // Type Error and event id 1 must begin a row, with the licence message on the same
            // line. The table has that description column only when the query asks for it with /v.
            Assert.Matches(@"\nError +1 +.*License doesn't exists or not valid", output);
            Assert.Equal(output, elsewhere);
        }

        /// <summary>
        /// A minimal HL7Service runs under mono-service; its OnStop takes 3 s and then writes a
        /// file named stopped. UninstallActions must wait for that stop before it exits, and
        /// mono-service must then remove its lock file.
        /// </summary>
        [Fact]
        public void UninstallActionsStopsTheServiceThatMonoServiceRuns()
        {
            string dir = Programs.NewFolder("service"), output;
            File.WriteAllText(Path.Combine(dir, "HL7Service.cs"),
                "class S : System.ServiceProcess.ServiceBase {" +
                " protected override void OnStop() { System.Threading.Thread.Sleep(3000); System.IO.File.WriteAllText(\"stopped\", \"\"); }" +
                " static void Main() { System.ServiceProcess.ServiceBase.Run(new S { ServiceName = \"HL7Service\" }); } }");
            Assert.Equal(0, Programs.Run("/usr/lib/mono/4.5/mcs.exe", "-r:System.ServiceProcess HL7Service.cs", dir, out output));
            string lockFile = "/tmp/HL7Service.exe.lock";
            // Deleting a leftover lock file keeps the check below from reading an old process id.
            File.Delete(lockFile);
            // mono-service puts the service in the background and returns at once. -d: sets the
            // service's working directory to dir, where OnStop writes stopped.
            Process.Start(new ProcessStartInfo("mono-service", "-d:" + dir + " " + Path.Combine(dir, "HL7Service.exe")) { UseShellExecute = false }).WaitForExit();
            // mono-service writes the lock file at once, but takes TERM only once the service runs (SigCgt has signal 15)
            Func<bool> running = () => { try { return File.ReadAllLines("/proc/" + File.ReadAllText(lockFile).Trim() + "/status")
                .Any(l => l.StartsWith("SigCgt:") && (Convert.ToUInt64(l.Substring(7).Trim(), 16) & 0x4000) != 0); } catch (IOException) { return false; } };
            // Polls for up to 100 × 100 ms = 10 s. SigCgt is a hex mask of caught signals in which
            // signal n is bit n − 1, so TERM (15) is bit 14, i.e. 0x4000. A lock file that is
            // missing or has no live process behind it gives an IOException and counts as not yet
            // running.
            for (int i = 0; i < 100 && !running(); i++) Thread.Sleep(100);
            Assert.True(running());

            // from a folder with nothing to back up
            string uninstall = Programs.NewFolder("uninstall");
            foreach (string f in new[] { "UninstallActions.exe", "ServiceControlStandIn.dll" })
                File.Copy(Path.Combine(Programs.Bin, f), Path.Combine(uninstall, f));
            // Programs.Run returns only after the exit, so the next check sees the state at the
            // moment UninstallActions finished.
            Assert.Equal(0, Programs.Run(Path.Combine(uninstall, "UninstallActions.exe"), "", uninstall, out output));
            // it waits until the service has stopped (it takes 3 s) before the backup
            Assert.True(File.Exists(Path.Combine(dir, "stopped")));

            // The lock file must vanish within 10 s, as the mono-service process ends after the
            // stop.
            for (int i = 0; i < 100 && File.Exists(lockFile); i++) Thread.Sleep(100);
            Assert.False(File.Exists(lockFile));
        }
    }

    /// <summary>
    /// Tests in this collection never run alongside another collection, because the test changes
    /// the process-wide working directory.
    /// </summary>
    [CollectionDefinition("Service configuration window", DisableParallelization = true)]
    public class ServiceConfigurationWindowCollection { }

    // MainForm opens HL7Service.exe.config in the working directory, as when started from bin/, and
    // is constructed as Program does once the licence check has passed.
    [Collection("Service configuration window")]
    public class ConfigurationMainFormTests
    {
        [Fact]
        public void MainFormSavesASettingAndARemoteApplicationThatTheServiceReads()
        {
            // MainForm reads and writes HL7Service.exe.config in the working directory. The test
            // therefore points that directory at a copy of bin's files and restores it in finally,
            // even when the form throws.
            string dir = Programs.NewFolder("serviceconfig");
            foreach (string f in new[] { "HL7Service.exe", "HL7Service.exe.config" })
                File.Copy(Path.Combine(Programs.Bin, f), Path.Combine(dir, f));
            string cwd = Environment.CurrentDirectory, port = null, message = null;
            Environment.CurrentDirectory = dir;
            try
            {
                // Built with the same arguments Program passes after its licence check; the
                // message must appear in lblEvalMessage.
                var form = new MainForm(false, "Your license will expire in 5 days");
                // All work happens in Shown, after the grids are bound. The handler changes
                // ListenerPort to 2599, adds LAB through the grid's binding list, clicks Save, and
                // closes the form so that ShowDialog returns.
                form.Shown += (s, e) =>
                {
                    message = EditorTests.Named<Label>(form, "lblEvalMessage").Text;
                    DataGridViewRow listener = EditorTests.Named<DataGridView>(form, "dgvSettings").Rows.Cast<DataGridViewRow>()
                        .Single(r => (string)r.Cells[0].Value == "ListenerPort");
                    port = (string)listener.Cells[1].Value;
                    listener.Cells[1].Value = "2599";
                    var apps = (BindingList<RemoteApplicationElement>)EditorTests.Named<DataGridView>(form, "dgvRemoteApplications").DataSource;
                    RemoteApplicationElement lab = apps.AddNew();
                    lab.RemoteApplicationName = "LAB";
                    lab.RemoteApplicationFacility = "LABFAC";
                    lab.RemoteApplicationPort = "2577";
                    lab.IsActive = true;
                    EditorTests.Named<Button>(form, "btnSave").PerformClick();
                    form.Close();
                };
                form.ShowDialog();
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            Assert.Equal("Your license will expire in 5 days", message);
            // 2575 is the port that bin's HL7Service.exe.config held, as the form read it before
            // the edit.
            Assert.Equal("2575", port);

            // The saved file is read back as the service reads it, through a fresh Configuration.
            // A value kept only in the form would fail here.
            var service = new ConfigurationHandler(ConfigurationManager.OpenExeConfiguration(Path.Combine(dir, "HL7Service.exe")));
            Assert.Equal(2599, service.ListenerPort);
            // The existing HIS^HOSPITAL entry must stay first, with LAB^LABFAC appended after it.
            Assert.Equal(new[] { "HIS^HOSPITAL", "LAB^LABFAC" },
                service.Remote_Applications_List.Select(a => a.RemoteApplicationName + "^" + a.RemoteApplicationFacility));
            int index;
            RemoteApplicationElement saved = service.FindRemoteApplicationByNameAndFacility("LAB", "LABFAC", out index);
            Assert.Equal("2577", saved.RemoteApplicationPort);
            Assert.True(saved.IsActive);
        }
    }
}
