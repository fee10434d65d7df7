using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace HL7Engine.Tests
{
    public class UninstallActionsTests
    {
        [Fact]
        public void BacksUpTheFilesOfItsFolder()
        {
            string backup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DALVONEX", "HL7Backup");
            if (Directory.Exists(backup)) Directory.Delete(backup, true);
            string dir = Programs.NewFolder("uninstall");
            foreach (string f in new[] { "UninstallActions.exe", "ServiceControlStandIn.dll" })
                File.Copy(Path.Combine(Programs.Bin, f), Path.Combine(dir, f));
            foreach (string f in new[] { "hl7types.xml", "HL7Service.exe.config", "msgRules.v25", "segDefs.v25", "notes.txt" })
                File.WriteAllText(Path.Combine(dir, f), f);
            Directory.CreateDirectory(Path.Combine(dir, "DICOMTemplates"));
            File.WriteAllText(Path.Combine(dir, "DICOMTemplates", "DICOMDefinition_1.dcm"), "dcm");

            string output;
            Assert.Equal(0, Programs.Run(Path.Combine(dir, "UninstallActions.exe"), "", dir, out output));

            var saved = Directory.GetFiles(backup, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(backup.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            Assert.Equal(new[] { "DICOMTemplates/DICOMDefinition_1.dcm", "HL7Service.exe.config", "hl7types.xml", "msgRules.v25", "segDefs.v25" }, saved);
            Assert.Equal("msgRules.v25", File.ReadAllText(Path.Combine(backup, "msgRules.v25")));
        }

        [Fact]
        public void WaitsForTheServiceToStopBeforeItBacksUpItsDatabase()
        {
            string backup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DALVONEX", "HL7Backup");
            if (Directory.Exists(backup)) Directory.Delete(backup, true);
            string dir = Programs.NewFolder("uninstall"), output;
            foreach (string f in new[] { "UninstallActions.exe", "ServiceControlStandIn.dll" })
                File.Copy(Path.Combine(Programs.Bin, f), Path.Combine(dir, f));
            // a service of this folder that writes its database when it stops, 3 s after it is asked to
            File.WriteAllText(Path.Combine(dir, "HL7Service.cs"),
                "class S : System.ServiceProcess.ServiceBase {" +
                " protected override void OnStop() { System.Threading.Thread.Sleep(3000); System.IO.File.WriteAllText(\"DicomServer.db\", \"closed\"); }" +
                " static void Main() { System.ServiceProcess.ServiceBase.Run(new S { ServiceName = \"HL7Service\" }); } }");
            Assert.Equal(0, Programs.Run("/usr/lib/mono/4.5/mcs.exe", "-r:System.ServiceProcess HL7Service.cs", dir, out output));
            File.WriteAllText(Path.Combine(dir, "DicomServer.db"), "open");
            string lockFile = "/tmp/HL7Service.exe.lock";
            File.Delete(lockFile);
            Process.Start(new ProcessStartInfo("mono-service", "-d:" + dir + " " + Path.Combine(dir, "HL7Service.exe")) { UseShellExecute = false }).WaitForExit();
            // mono-service writes the lock file at once, but takes TERM only once the service runs (SigCgt has signal 15)
            Func<bool> running = () => { try { return File.ReadAllLines("/proc/" + File.ReadAllText(lockFile).Trim() + "/status")
                .Any(l => l.StartsWith("SigCgt:") && (Convert.ToUInt64(l.Substring(7).Trim(), 16) & 0x4000) != 0); } catch (IOException) { return false; } };
            for (int i = 0; i < 100 && !running(); i++) Thread.Sleep(100);
            Assert.True(running());

            Assert.Equal(0, Programs.Run(Path.Combine(dir, "UninstallActions.exe"), "", dir, out output));
            Assert.Equal("closed", File.ReadAllText(Path.Combine(backup, "DicomServer.db")));
        }
    }
}
