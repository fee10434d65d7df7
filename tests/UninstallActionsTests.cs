/*
 * Copies UninstallActions.exe into a fresh folder with sample files beside it, runs it, and checks
 * which files appear in the backup folder under the common application data directory.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace HL7Engine.Tests
{
    public class UninstallActionsTests
    {
        [Fact]
        public void BacksUpTheFilesOfItsFolder()
        {
            string backup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DALVONEX", "HL7Backup");
            // An old backup is removed first so that only files from this run are counted.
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

            // Each path is made relative by cutting the backup prefix and its separator, then
            // sorted ordinally, so "HL7Service.exe.config" comes before "hl7types.xml".
            var saved = Directory.GetFiles(backup, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(backup.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            // notes.txt and the two copied binaries are not expected, so the uninstaller must skip
            // them while keeping the subfolder's file.
            Assert.Equal(new[] { "DICOMTemplates/DICOMDefinition_1.dcm", "HL7Service.exe.config", "hl7types.xml", "msgRules.v25", "segDefs.v25" }, saved);
            // Each file holds its own name as text, so this checks content was copied, not just
            // the name.
            Assert.Equal("msgRules.v25", File.ReadAllText(Path.Combine(backup, "msgRules.v25")));
        }
    }
}
