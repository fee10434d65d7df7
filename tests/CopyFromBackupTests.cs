/*
 * Runs CopyFromBackup.exe on a new folder that holds five expected files plus notes.txt, and
 * checks that exactly those five are copied unchanged into its CleanDefinitions subfolder. It then
 * runs the program on a folder that does not exist, and with no argument from the install folder
 * itself. Both runs exit with 0, the missing folder is not created, and the last run prints
 * nothing.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace HL7Engine.Tests
{
    public class CopyFromBackupTests
    {
        [Fact]
        public void CopiesTheListedFilesAndDefinitionsIntoCleanDefinitions()
        {
            string dir = Programs.NewFolder("install");
            foreach (string f in new[] { "HL7Service.exe.config", "DicomServer.db", "hl7types.xml", "msgRules.251", "segDefs.251", "notes.txt" })
                File.WriteAllText(Path.Combine(dir, f), f);
            string exe = Path.Combine(Programs.Bin, "CopyFromBackup.exe"), output;

            Assert.Equal(0, Programs.Run(exe, "\"" + dir + "\"", Programs.Bin, out output));
            string clean = Path.Combine(dir, "CleanDefinitions");
            // Ordinal order puts uppercase before lowercase, so HL7Service.exe.config sorts before
            // hl7types.xml.
            Assert.Equal(new[] { "DicomServer.db", "HL7Service.exe.config", "hl7types.xml", "msgRules.251", "segDefs.251" },
                Directory.GetFiles(clean).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray());
            Assert.Equal("segDefs.251", File.ReadAllText(Path.Combine(clean, "segDefs.251")));

            string missing = Path.Combine(dir, "missing");
            Assert.Equal(0, Programs.Run(exe, "\"" + missing + "\"", Programs.Bin, out output));
            Assert.Equal(0, Programs.Run(exe, "", dir, out output));
            Assert.False(Directory.Exists(missing));
            Assert.Equal("", output);
        }
    }
}
